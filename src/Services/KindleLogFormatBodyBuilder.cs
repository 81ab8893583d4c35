/*
 * Renders a plain-text metrics log body. It consists of a header with a protocol line, content
 * type, encoding and content length, then two blank lines, then Metadata, Software Versions and
 * Events sections separated by blank lines. Callers set the device type, software versions, domain
 * and source in the constructor, add events through chained WithEvent calls, and call Build once
 * the events are in. The content is rendered into its own buffer first because the header must
 * state its length.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using CloudDrive.Installer.Win.Util;

namespace CloudDrive.Installer.Win.Services
{
    public class KindleLogFormatBodyBuilder
    {
        private readonly string _deviceType;
        private readonly IEnumerable<KeyValuePair<string, string>> _softwareVersions;
        private readonly string _eventDomain;
        private readonly string _eventSource;
        private readonly List<EventDescriptor> _events;

        public KindleLogFormatBodyBuilder(
            string deviceType,
            IEnumerable<KeyValuePair<string, string>> softwareVersions,
            string eventDomain,
            string eventSource)
        {
            _deviceType = deviceType;
            // Stored as given; the sequence is enumerated only when Build runs, so an iterator
            // yields its values at that point.
            _softwareVersions = softwareVersions;
            _eventDomain = eventDomain;
            _eventSource = eventSource;
            _events = new List<EventDescriptor>();
        }

        public KindleLogFormatBodyBuilder WithEvent(
            string eventName,
            DateTimeOffset dateTime,
            IEnumerable<KeyValuePair<string, string>> attributes = null)
        {
            // A null attribute list becomes an empty dictionary, so the event line gets an empty
            // attribute field instead of a null enumeration throwing during Build.
            _events.Add(
                new EventDescriptor(
                    eventName,
                    dateTime,
                    attributes ?? new Dictionary<string, string>()));

            return this;
        }

        /// <summary>
        /// Build clears nothing, so each call renders every event added so far.
        /// </summary>
        public string Build()
        {
            var contentBuilder = new StringBuilder();

            BuildMetadata(contentBuilder);
            BuildSectionSpacer(contentBuilder);
            BuildSoftwareVersions(contentBuilder);
            BuildSectionSpacer(contentBuilder);
            BuildEvents(contentBuilder);

            var builder = new StringBuilder();
            // The length is the content builder's character count, for example 120 characters
            // gives Content-Length: 120.
            BuildHeader(builder, contentBuilder.Length);
            BuildSectionSpacer(builder);
            BuildSectionSpacer(builder);
            builder.Append(contentBuilder);
            return builder.ToString();
        }

        private static void BuildSectionSpacer(StringBuilder contentBuilder)
        {
            contentBuilder.AppendUnixLine();
        }

        private static void BuildHeader(StringBuilder builder, long length)
        {
            builder.AppendUnixLine("MFBS/1.0 1");
            builder.AppendUnixLine("Content-Type: Text/Plain");
            builder.AppendUnixLine("Content-Encoding: UTF8");
            // The formatted line is ended by a separate AppendUnixLine call, keeping the same line
            // ending as the literal lines.
            builder.AppendFormat("Content-Length: {0}", length);
            builder.AppendUnixLine();
        }

        private void BuildEvents(StringBuilder builder)
        {
            builder.AppendUnixLine("[Events]");

            foreach (var eventDescriptor in _events)
            {
                BuildEvent(builder, eventDescriptor);
            }

        }

        private void BuildEvent(StringBuilder builder, EventDescriptor @event)
        {
            // With the installer's values, an Opened counter renders as the UTC stamp followed by
            // CloudDrive: I CloudDriveDesktop:StubInstaller:Opened=1: -, with the comment field
            // empty before the trailing dash.
            builder.AppendFormat("{0} {1}: I {2}:{3}:{4}:{5} -", // <timestamp> <domain>: <severity: string> <source>:<event name>:<comma-separated list of attributes>:<comment>
                                 @event.DateTime.ToUniversalTime().ToString("yyMMdd:HHmmss", CultureInfo.InvariantCulture),
                                 _eventDomain, //domain
                                 _eventSource, //source
                                 @event.EventName, //event name
                                 ToCommaSeparatedList(@event.Attributes), //attributes list
                                 @event.Comment); //optional comment
            builder.AppendUnixLine();
        }

        /// <summary>
        /// Joins pairs as key=value with a comma and a space between them, for example (a,1) and
        /// (b,2) give a=1, b=2; an empty sequence gives an empty string.
        /// </summary>
        private static string ToCommaSeparatedList(IEnumerable<KeyValuePair<string, string>> items)
        {
            var builder = new StringBuilder();
            var isFirst = true;
            foreach (var item in items)
            {
                if (!isFirst)
                {
                    builder.Append(", ");
                }

                isFirst = false;

                builder.AppendFormat("{0}={1}", item.Key, item.Value);
            }

            return builder.ToString();
        }

        private void BuildSoftwareVersions(StringBuilder builder)
        {
            builder.AppendUnixLine("[Software Versions]");
            foreach (var softwareVersion in _softwareVersions)
            {
                builder.AppendFormat("{0}: {1}", softwareVersion.Key, softwareVersion.Value);
                builder.AppendUnixLine();
            }
        }

        private void BuildMetadata(StringBuilder builder)
        {
            builder.AppendUnixLine("[Metadata]");
            builder.AppendUnixLine("LogType: Metrics");
            builder.AppendFormat("DeviceType: {0}", _deviceType);
            builder.AppendUnixLine();
        }

        /// <summary>
        /// Immutable record of one added event. Comment is always empty, so every event line ends
        /// with a colon, a space and a dash.
        /// </summary>
        private class EventDescriptor
        {
            public string EventName { get; private set; }
            public IEnumerable<KeyValuePair<string, string>> Attributes { get; private set; }
            public DateTimeOffset DateTime { get; private set; }
            public string Comment { get; private set; }

            public EventDescriptor(string eventName, DateTimeOffset dateTime, IEnumerable<KeyValuePair<string, string>> eventInformation)
            {
                EventName = eventName;
                DateTime = dateTime;
                Attributes = eventInformation;
                Comment = string.Empty;
            }
        }
    }
}

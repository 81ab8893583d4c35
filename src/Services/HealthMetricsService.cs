/*
 * Posts one health event per call to a metrics endpoint. SendHealthMetricAsync has the log-format
 * builder render a body holding a single event, using the subclass's domain, source, event name
 * and software versions. It adds a key query parameter from GenerateKey to the URI and hands the
 * body, with device headers, to a PostOffice that uploads it in the background. Dispose forwards
 * to the PostOffice, which waits for open uploads.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace CloudDrive.Installer.Win.Services
{
    /// <summary>
    ///     Dependency service that allows for easy interfacing with a specific Cloud Drive health metrics
    ///     backend.
    /// </summary>
    public abstract class HealthMetricsService : IDisposable, IHealthMetricsService
    {
        private readonly string _healthMetricUri;
        private readonly PostOffice _postOffice;

        protected HealthMetricsService(string healthMetricUri)
        {
            _healthMetricUri = healthMetricUri;
            _postOffice = new PostOffice();
        }

        public void Dispose()
        {
            _postOffice.Dispose();
        }

        /// <summary>
        /// Each of these is read again on every send, so a subclass can compute them per call.
        /// </summary>
        protected abstract string EventDomain { get; }
        protected abstract string EventSource { get; }
        protected abstract string EventName { get; }
        protected abstract string CustomerId { get; }
        protected abstract string ClientId { get; }
        protected abstract string XDsn { get; }
        protected abstract string XDeviceType { get; }
        protected abstract string XDeviceFirmwareVersion { get; }
        protected abstract string UserAgent { get; }
        protected abstract string UserAgentSoftwareVersion { get; }
        protected abstract IEnumerable<KeyValuePair<string, string>> SoftwareVersions { get; }
        protected abstract string GenerateKey();


        /// <summary>
        /// Each pair becomes one name=value attribute of the single event, for example Opened with
        /// 1 gives Opened=1. The event is stamped with the local time, which the builder converts
        /// to UTC.
        /// </summary>
        public void SendHealthMetricAsync(IEnumerable<KeyValuePair<string, string>> counterValuePairs)
        {
            var bodyBuilder = new KindleLogFormatBodyBuilder(XDeviceType, SoftwareVersions, EventDomain, EventSource)
                .WithEvent(EventName, DateTime.Now, counterValuePairs);

            var uri = WithLogKey(_healthMetricUri);
            var body = bodyBuilder.Build();

            _postOffice.PostAsync(
                uri,
                body,
                headers =>
                    {
                        headers["X-DSN"] = XDsn;
                        headers["X-DeviceType"] = XDeviceType;
                        headers["X-DeviceFirmwareVersion"] = XDeviceFirmwareVersion;
                        headers["X-Content-Type"] = "KindleLogFormat-1.0";
                        // The user agent is the two values joined by a slash, for example Agent
                        // and 2.0 give Agent/2.0.
                        headers[HttpRequestHeader.UserAgent] = string.Format("{0}/{1}", UserAgent,
                                                                              UserAgentSoftwareVersion);
                    });
        }

        /// <summary>
        /// GenerateKey is called once per send, so each upload gets its own key when the subclass
        /// returns a fresh one; a base URI U becomes U?key=K.
        /// </summary>
        private string WithLogKey(string uri)
        {
            return string.Format("{0}?key={1}", uri, GenerateKey());
        }
    }
}

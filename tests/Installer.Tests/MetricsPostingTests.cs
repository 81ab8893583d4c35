/*
 * Checks what goes over the wire. A business event is one JSON object whose fixed fields override
 * the caller's pairs. A health event is a log-format body posted under a new key each time.
 * Disposing the post office waits for an upload still in flight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CloudDrive.Installer.Win.Services;
using Xunit;

namespace CloudDrive.Installer.Win.Tests
{
    public class MetricsPostingTests
    {
        private static readonly AppArguments NoArguments = new AppArguments(new string[0]);

        [Fact]
        public void BusinessMetricIsOneJsonObjectWhereTheFixedFieldsWin()
        {
            string url;
            using (var receiver = Peer.Start(out url))
            {
                using (var service = new InstallerBusinessMetricsService(url + "business", "serial", NoArguments))
                {
                    // The caller's EVENT_NAME of "caller" must lose to the fixed field, while its
                    // own key K passes through.
                    service.SendBusinessMetricAsync("Evt", "tag", new Dictionary<string, string> { { "EVENT_NAME", "caller" }, { "K", "v" } });
                    // No caller pairs at all counts as none.
                    service.SendBusinessMetricAsync("Bare");
                }

                // Posts are found by their quoted event name because the uploads can arrive in any
                // order.
                var post = receiver.Received.Single(p => p.Contains("\"Evt\""));
                Assert.StartsWith("POST /business\nContent-Type: application/json\n", post);
                var json = Peer.Json(post);
                Assert.Equal("Evt", json["EVENT_NAME"]);
                Assert.Equal("tag", json["EVENT_TAG"]);
                Assert.Equal("v", json["K"]);
                Assert.Equal("serial", json["DEVICE_SERIAL_NUMBER"]);
                // The start and end timestamps are equal, since one event is a single moment.
                Assert.Equal(json["START_DATETIME_UTC"], json["END_DATETIME_UTC"]);
                var bare = Peer.Json(receiver.Received.Single(p => p.Contains("\"Bare\"")));
                // With no tag given, EVENT_TAG is sent as an empty string, not left out.
                Assert.Equal("", bare["EVENT_TAG"]);
                // The run's own session id, the same on each of its events.
                Guid sessionId;
                // SESSION_ID parses as a Guid and is the same on both events.
                Assert.True(Guid.TryParse(json["SESSION_ID"], out sessionId));
                Assert.Equal(json["SESSION_ID"], bare["SESSION_ID"]);
            }
        }

        [Fact]
        public void HealthMetricIsALogFormatBodyUnderAFreshKey()
        {
            string url;
            using (var receiver = Peer.Start(out url))
            {
                using (var service = new InstallerHealthMetricsService(url + "health", "serial", NoArguments))
                {
                    service.SendHealthMetricAsync(new Dictionary<string, string> { { "a", "1" }, { "b", "2" } });
                    service.SendHealthMetricAsync(new Dictionary<string, string>());
                }

                var posts = receiver.Received;
                // The key must be a fixed name, a number, 32 lowercase hex digits and .log. Posts
                // without a match give an empty string, which the next line rejects.
                var keys = posts.Select(p => Regex.Match(p, @"^POST /health\?key=AmazonCloudDriveInstaller\.\d+\.[0-9a-f]{32}\.log\n").Value).ToArray();
                Assert.All(keys, k => Assert.NotEqual("", k));
                // Two sends in one run get different keys.
                Assert.NotEqual(keys[0], keys[1]);

                var post = posts.Single(p => p.Contains("a=1"));
                // The headers carry the serial given to the constructor and the settings' client
                // id as the device type.
                Assert.Contains("\nUser-Agent: CloudDriveWinInstaller/1.0.0.0\nX-DSN: serial\nX-DeviceType: WinDesktopSetupClient\n" +
                                "X-DeviceFirmwareVersion: dev\nX-Content-Type: KindleLogFormat-1.0\n", post);
                var body = Peer.Body(post);
                var content = "[Metadata]\nLogType: Metrics\nDeviceType: WinDesktopSetupClient\n\n" +
                              "[Software Versions]\nCloudDriveDesktop: 1.0.0.0\n\n[Events]\n";
                Assert.StartsWith("MFBS/1.0 1\nContent-Type: Text/Plain\nContent-Encoding: UTF8\n", body);
                // Content-Length counts the characters from the [Metadata] section to the end of
                // the body, and is followed by three line breaks. For example, with the header
                // content shown, the length covers it plus the event line.
                var header = string.Format("Content-Length: {0}\n\n\n", body.Length - body.IndexOf(content));
                Assert.Contains(header + content, body);
                // The event line is two six-digit groups, the level I, then source:name: followed
                // by the pairs joined with ", " and ending in ": -".
                Assert.Matches(@"\n\d{6}:\d{6} CloudDrive: I CloudDriveDesktop:StubInstaller:a=1, b=2: -\n$", body);
                // An empty dictionary leaves the pair list empty, which gives StubInstaller:: -.
                Assert.Matches(@"StubInstaller:: -\n$", Peer.Body(posts.Single(p => !p.Contains("a=1"))));
            }
        }

        [Fact]
        public void DisposeWaitsForAnUploadInFlight()
        {
            string url;
            using (var receiver = Peer.Start(out url))
            {
                using (var postOffice = new PostOffice())
                {
                    // PostAsync returns without waiting for the upload to finish.
                    postOffice.PostAsync(url + "late", "body");
                }

                // Exactly one post is recorded after Dispose returns. The receiver records a post
                // before it replies, so Dispose must have waited for the reply.
                Assert.Single(receiver.Received);
            }
        }
    }
}

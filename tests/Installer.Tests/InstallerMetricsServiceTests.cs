/*
 * Checks which channels each installer event reaches, how the command-line switches change the
 * event prefix and add a source, and that durations are written in the invariant culture. Each
 * test runs one service against a local receiver and reads the posts after the service is
 * disposed.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using CloudDrive.Installer.Win.Services;
using MetricsServer;
using Xunit;

namespace CloudDrive.Installer.Win.Tests
{
    public class InstallerMetricsServiceTests
    {
        [Fact]
        public void EachEventGoesToItsChannels()
        {
            // Each event is sent exactly once, so any count above one comes from the service
            // itself.
            var received = Run(new string[0], service =>
                {
                    service.OnInstallerOpenedAsync();
                    service.OnInstallerCancelledAsync();
                    service.OnInstallCompleteAsync();
                    service.OnInstallValidationFailedAsync();
                    service.OnInstallerErrorAsync(new InvalidOperationException());
                    service.OnRetry();
                    service.OnDownloadTimeAsync(TimeSpan.FromMilliseconds(2));
                    service.OnTimeAsync(TimeSpan.FromMilliseconds(3));
                });

            // ValidationErrored, Errored and Time are health-only, so they are absent from the
            // business list.
            Assert.Equal(
                new[] { "StubInstallerCancelled", "StubInstallerCompleted", "StubInstallerDownloadTime", "StubInstallerOpened", "StubInstallerRetry" },
                Peer.BusinessEvents(received).OrderBy(e => e));
            // Errored=1 appears twice across the validation and error calls. Durations are in
            // milliseconds: 2 ms gives DownloadTime=2. Ordinal sorting keeps the order independent
            // of the culture.
            Assert.Equal(
                new[] { "Cancelled=1", "Completed=1", "DownloadTime=2", "Errored=1", "Errored=1", "Opened=1", "Retry=1", "Time=3", "ValidationErrored=1" }
                    .Select(a => "CloudDriveDesktop:StubInstaller:" + a),
                Peer.HealthEvents(received).OrderBy(e => e, StringComparer.Ordinal));
        }

        /// <summary>
        /// Either switch, in any letter case, changes the prefix from StubInstaller to StubUpdater
        /// on both channels.
        /// </summary>
        [Theory]
        [InlineData("/QUIET")]
        [InlineData("/Unattended")]
        public void UpdateRunsReportAsStubUpdater(string arg)
        {
            var received = Run(new[] { arg }, service => service.OnInstallerOpenedAsync());

            Assert.Equal(new[] { "StubUpdaterOpened" }, Peer.BusinessEvents(received));
            Assert.Equal(new[] { "CloudDriveDesktop:StubUpdater:Opened=1" }, Peer.HealthEvents(received));
        }

        [Fact]
        public void CompletedCarriesTheGivenSource()
        {
            // Without a source, EachEventGoesToItsChannels finds no Source event.
            var received = Run(new[] { "/Source:partner" }, service => service.OnInstallCompleteAsync());

            // The completed event brings a separate Source event, whose tag is the switch value as
            // given: "/Source:partner" gives "partner".
            Assert.Equal(new[] { "StubInstallerCompleted", "StubInstallerSource:partner" }, Peer.BusinessEvents(received).OrderBy(e => e));
        }

        [Fact]
        public void DownloadTimeIsWrittenInInvariantCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes the decimal point as a comma, so culture-dependent formatting would
            // produce 1,2345.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // 12345 ticks, at 10,000 ticks per millisecond, is 1.2345 ms.
                var received = Run(new string[0], service => service.OnDownloadTimeAsync(TimeSpan.FromTicks(12345)));

                // On the business channel the duration goes in the FILE_DURATION field.
                Assert.Equal("1.2345", Peer.Json(received.Received.Single(p => p.StartsWith("POST /business")))["FILE_DURATION"]);
                Assert.Equal(new[] { "CloudDriveDesktop:StubInstaller:DownloadTime=1.2345" }, Peer.HealthEvents(received));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// Returns the receiver after it is closed, and its list of posts can still be read.
        /// </summary>
        private static MetricsReceiver Run(string[] args, Action<InstallerMetricsService> send)
        {
            string url;
            using (var receiver = Peer.Start(out url))
            {
                // Disposing the service before the receiver closes keeps every upload inside the
                // receiver's lifetime.
                using (var service = new InstallerMetricsService(url + "business", url + "health", "serial", new AppArguments(args)))
                {
                    send(service);
                }

                return receiver;
            }
        }
    }
}

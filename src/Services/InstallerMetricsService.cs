/*
 * Exposes the installer's lifecycle hooks and turns each one into business events, health counters
 * or both. It delegates to one installer business service and one installer health service, both
 * built from the same serial number and arguments. Business events go by enum with an optional
 * tag. Health counters are sent as one metric name with a string value: 1 for plain occurrences,
 * otherwise a measurement or a detected value. Dispose disposes both services in turn.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CloudDrive.Installer.Win.Enums;

namespace CloudDrive.Installer.Win.Services
{
    public class InstallerMetricsService : IInstallerMetricsService, IDisposable
    {
        private readonly InstallerBusinessMetricsService _businessMetricsService;
        private readonly InstallerHealthMetricsService _healthMetricsService;
        private readonly AppArguments _appArguments;

        public InstallerMetricsService(
            string businessMetricUri,
            string healthMetricUri,
            string deviceSerialNumber,
            AppArguments args)
        {
            _businessMetricsService = new InstallerBusinessMetricsService(
                businessMetricUri,
                deviceSerialNumber,
                args);

            _healthMetricsService = new InstallerHealthMetricsService(
                healthMetricUri,
                deviceSerialNumber,
                args);

            // Kept only to read the third-party installation source when the install completes.
            _appArguments = args;

        }

        public void OnInstallerOpenedAsync()
        {
            SendBusinessMetricAsync(StubInstallerMetric.Opened);
            SendHealthMetricAsync(StubInstallerMetric.Opened, "1");
        }

        public void OnInstallerCancelledAsync()
        {
            SendBusinessMetricAsync(StubInstallerMetric.Cancelled);
            SendHealthMetricAsync(StubInstallerMetric.Cancelled, "1");
        }

        public void OnInstallCompleteAsync()
        {
            SendBusinessMetricAsync(StubInstallerMetric.Completed);

            // This determines if third party source information is specified when installed
            if (_appArguments.ThirdPartyInstallationSource != null)
            {
                // Sent after Completed, with the source string as the event tag.
                SendBusinessMetricAsync(StubInstallerMetric.Source, _appArguments.ThirdPartyInstallationSource);
            }

            SendHealthMetricAsync(StubInstallerMetric.Completed, "1");
        }

        /// <summary>
        /// Sends no business event; a validation failure is counted twice in health, as
        /// ValidationErrored and as the general Errored.
        /// </summary>
        public void OnInstallValidationFailedAsync()
        {
            SendHealthMetricAsync(StubInstallerMetric.ValidationErrored, "1");
            SendHealthMetricAsync(StubInstallerMetric.Errored, "1");
        }

        /// <summary>
        /// Counts the error in health metrics only.
        /// </summary>
        public void OnInstallerErrorAsync(Exception error)
        {
            SendHealthMetricAsync(StubInstallerMetric.Errored, "1");
        }

        public void OnRetry()
        {
            SendBusinessMetricAsync(StubInstallerMetric.Retry);

            SendHealthMetricAsync(StubInstallerMetric.Retry, "1");
        }

        public void OnDownloadTimeAsync(TimeSpan duration)
        {
            // Invariant culture keeps a dot as the decimal separator, for example 1.25 seconds
            // becomes 1250 and half a millisecond becomes 0.5.
            string millis = duration.TotalMilliseconds.ToString(CultureInfo.InvariantCulture);

            // The business event carries the duration as its FILE_DURATION parameter, and the
            // health counter carries it as its value.
            SendBusinessMetricAsync(StubInstallerMetric.DownloadTime, userParameters: new Dictionary <string, string>{{"FILE_DURATION", millis}});
            SendHealthMetricAsync(StubInstallerMetric.DownloadTime, millis);
        }

        public void OnTimeAsync(TimeSpan duration)
        {
            // The total time is sent as a health counter only.
            string milli = duration.TotalMilliseconds.ToString(CultureInfo.InvariantCulture);

            SendHealthMetricAsync(StubInstallerMetric.Time, milli);
        }

        /// <summary>
        /// The detected value is both the business event's tag and the health counter's value, for
        /// example user type X gives the attribute UserType=X; the two UAC hooks below work the
        /// same way.
        /// </summary>
        public void OnUserTypeDetected(string userType)
        {
            SendBusinessMetricAsync(StubInstallerMetric.UserType, eventTag: userType);
            SendHealthMetricAsync(StubInstallerMetric.UserType, userType);
        }

        public void OnUacPolicyDetected(string policy)
        {
            SendBusinessMetricAsync(StubInstallerMetric.UacPolicy, eventTag:policy);
            SendHealthMetricAsync(StubInstallerMetric.UacPolicy, policy);
        }

        public void OnUacBehaviorDetected(string behavior)
        {
            SendBusinessMetricAsync(StubInstallerMetric.UacBehavior, eventTag: behavior);
            SendHealthMetricAsync(StubInstallerMetric.UacBehavior, behavior);
        }

        public void SendSyncClientDeprecationBusinessMetric(SyncDeprecationMetric syncDeprecationMetric)
        {
            SendBusinessMetricAsync(syncDeprecationMetric);
        }

        public void SendSyncClientDeprecationHealthMetric(SyncDeprecationMetric syncDeprecationMetric)
        {
            SendHealthMetricAsync(syncDeprecationMetric);
        }

        /// <summary>
        /// Each Dispose blocks while its PostOffice has open uploads, waiting up to five seconds
        /// per completion signal, so the business uploads drain before the health ones are waited
        /// on.
        /// </summary>
        public void Dispose()
        {
            _businessMetricsService.Dispose();
            _healthMetricsService.Dispose();
        }

        /// <summary>
        /// Passes through to the enum overloads of the business service, which add the mode prefix
        /// for StubInstallerMetric and none for SyncDeprecationMetric.
        /// </summary>
        private void SendBusinessMetricAsync(StubInstallerMetric metric, string eventTag = null,
                                             IEnumerable<KeyValuePair<string, string>> userParameters = null)
        {
            _businessMetricsService.SendBusinessMetricAsync(metric, eventTag, userParameters);
        }

        private void SendBusinessMetricAsync(SyncDeprecationMetric metric, string eventTag = null,
                                     IEnumerable<KeyValuePair<string, string>> userParameters = null)
        {
            _businessMetricsService.SendBusinessMetricAsync(metric, eventTag, userParameters);
        }

        private void SendHealthMetricAsync(IEnumerable<KeyValuePair<string, string>> counterValuePairs)
        {
            _healthMetricsService.SendHealthMetricAsync(counterValuePairs);
        }

        /// <summary>
        /// Wraps one metric as a single-pair counter list, for example Retry with the default value
        /// gives the attribute Retry=1.
        /// </summary>
        private void SendHealthMetricAsync(StubInstallerMetric metric, string value = "1")
        {
            SendHealthMetricAsync(new[] { new KeyValuePair<string, string>(metric.ToString(), value) });
        }

        //This is for PFS sync client deprecation metrics purpose only
        private void SendHealthMetricAsync(SyncDeprecationMetric metric, string value = "1")
        {
            // Same shape as the StubInstallerMetric overload; the health event name stays the
            // run's StubInstaller or StubUpdater name.
            SendHealthMetricAsync(new[] { new KeyValuePair<string, string>(metric.ToString(), value) });
        }
    }
}

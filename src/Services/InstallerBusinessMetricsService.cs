/*
 * Supplies the installer's identity values to the business-metrics base class and adds overloads
 * that take metric enums instead of raw event names. The install-or-update mode is fixed at
 * construction from the command-line arguments. StubInstallerMetric values get a StubInstaller or
 * StubUpdater prefix from that mode, while SyncDeprecationMetric values are sent under their bare
 * enum name.
 */
using System.Collections.Generic;
using System.Linq;
using CloudDrive.Installer.Win.Configuration;
using CloudDrive.Installer.Win.Enums;
using CloudDrive.Installer.Win.Resources;
using CloudDrive.Installer.Win.Util;

namespace CloudDrive.Installer.Win.Services
{
    public class InstallerBusinessMetricsService : BusinessMetricsService
    {
        private readonly string _deviceSerialNumber;
        /// <summary>
        /// True when the run is unattended or quiet; it selects the StubUpdater prefix instead of
        /// StubInstaller.
        /// </summary>
        private readonly bool _isUpdate;

        protected override string ClientVersion
        {
            get { return ClientInfo.Version; }
        }

        protected override string CustomerId
        {
            // A fixed value sent with every event from this class.
            get { return "UNKNOWN_CUSTOMER"; }
        }

        protected override string ClientId
        {
            get { return Settings.WindowsCloudDriveDesktopClientId; }
        }

        protected override string DeviceSerialNumber
        {
            get { return _deviceSerialNumber; }
        }

        protected override string DevicePlatform
        {
            // The platform enum name of the running OS, such as Win32NT.
            get { return System.Environment.OSVersion.Platform.ToString(); }
        }

        //this is actually the OS version
        protected override string DeviceVersion
        {
            get { return System.Environment.OSVersion.Version.ToString(); }
        }

        protected override string DeviceModel
        {
            get { return ClientInfo.DeviceModel; }
        }

        public InstallerBusinessMetricsService(
            string businessMetricUri,
            string deviceSerialNumber,
            AppArguments args)
            : base(businessMetricUri)
        {
            _deviceSerialNumber = deviceSerialNumber;
            _isUpdate = args.Unattended || args.Quiet;
        }

        public void SendBusinessMetricAsync(
            StubInstallerMetric metric,
            string eventTag = null,
            IEnumerable<KeyValuePair<string, string>> userParameters = null)
        {
            // A null argument becomes an empty sequence, so the merge in the base class is always
            // given a sequence.
            userParameters = userParameters ?? Enumerable.Empty<KeyValuePair<string, string>>();
            SendBusinessMetricAsync(ToEventName(metric), eventTag, userParameters);
        }

        public void SendBusinessMetricAsync(
            SyncDeprecationMetric metric,
            string eventTag = null,
            IEnumerable<KeyValuePair<string, string>> userParameters = null)
        {
            userParameters = userParameters ?? Enumerable.Empty<KeyValuePair<string, string>>();
            // No mode prefix is added here: the enum name is used as the event name as it stands.
            SendBusinessMetricAsync(metric.ToString(), eventTag, userParameters);
        }

        /// <summary>
        /// Builds the prefixed event name, for example Opened becomes StubUpdaterOpened in an
        /// unattended or quiet run and StubInstallerOpened otherwise.
        /// </summary>
        private string ToEventName(StubInstallerMetric metric)
        {
            if (_isUpdate)
            {
                return string.Format("StubUpdater{0}", metric);
            }

            return string.Format("StubInstaller{0}", metric);
        }
    }
}

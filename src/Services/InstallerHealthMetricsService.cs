/*
 * Supplies the installer's values to the health-metrics base class: fixed domain and source
 * strings, device headers from the serial number and client settings, a single software-version
 * entry, and a fresh log-file key per upload. The event name depends on whether the arguments mark
 * an unattended or quiet run, which is fixed at construction.
 */
using System;
using System.Collections.Generic;
using CloudDrive.Installer.Win.Configuration;
using CloudDrive.Installer.Win.Resources;

namespace CloudDrive.Installer.Win.Services
{
    public class InstallerHealthMetricsService : HealthMetricsService
    {
        private readonly string _deviceSerialNumber;
        private readonly bool _isUpdate;

        protected override string EventDomain
        {
            get { return "CloudDrive"; }
        }

        protected override string EventSource
        {
            get { return "CloudDriveDesktop"; }
        }

        protected override string EventName
        {
            // Every counter sent during a run is filed under this one event name: StubUpdater for
            // unattended or quiet runs and StubInstaller otherwise.
            get
            {
                if (_isUpdate)
                {
                    return "StubUpdater";
                }

                return "StubInstaller";
            }
        }

        /// <summary>
        /// Not an override; it is shared by the firmware header, the user-agent version and the
        /// software-version entry.
        /// </summary>
        protected string ClientVersion
        {
            get { return ClientInfo.Version; }
        }

        protected override string CustomerId
        {
            get { return "UNKNOWN_CUSTOMER"; }
        }

        protected override string ClientId
        {
            get { return Settings.WindowsCloudDriveDesktopClientId; }
        }

        protected override string XDsn
        {
            get { return _deviceSerialNumber; }
        }

        protected override string XDeviceType
        {
            get { return Settings.WindowsCloudDriveDesktopClientId; }
        }

        protected override string XDeviceFirmwareVersion
        {
            // Debug builds report dev in place of the client version.
            get { return Build.IsDebug ? "dev" : ClientVersion; }
        }

        protected override string UserAgent
        {
            get { return "CloudDriveWinInstaller"; }
        }

        protected override string UserAgentSoftwareVersion
        {
            get { return ClientVersion; }
        }

        protected override IEnumerable<KeyValuePair<string, string>> SoftwareVersions
        {
            // Yields one pair each time it is enumerated, which the builder writes as the line
            // CloudDriveDesktop: followed by the version.
            get { yield return new KeyValuePair<string, string>(EventSource, ClientVersion); }
        }

        public InstallerHealthMetricsService(
            string healthMetricUri,
            string deviceSerialNumber,
            AppArguments args)
            : base(healthMetricUri)
        {
            _deviceSerialNumber = deviceSerialNumber;
            _isUpdate = args.Unattended || args.Quiet;
        }

        protected override string GenerateKey()
        {
            // Counts whole seconds since DateTimeOffset.MinValue, the start of year 1, not since
            // 1970.
            var epoch = (long)(DateTimeOffset.UtcNow - DateTimeOffset.MinValue).TotalSeconds;
            var guid = Guid.NewGuid().ToString("N");

            // The key is a log-file name holding that seconds count and a 32-digit GUID without
            // dashes, so two keys made in the same second still differ.
            return string.Format("AmazonCloudDriveInstaller.{0}.{1}.log", epoch, guid);
        }
    }
}

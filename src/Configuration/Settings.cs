using System.Configuration;

namespace CloudDrive.Installer.Win.Configuration
{
    public static class Settings
    {
        /// <summary>
        /// Sent as the client id of every metric and as the health channel's device type.
        /// </summary>
        public const string WindowsCloudDriveDesktopClientId = "WinDesktopSetupClient";

        // Read from the program's .config file, so the endpoints change without a rebuild.
        public static string BusinessMetricUri
        {
            get { return ConfigurationManager.AppSettings["BusinessMetricUri"]; }
        }

        public static string HealthMetricUri
        {
            get { return ConfigurationManager.AppSettings["HealthMetricUri"]; }
        }
    }
}

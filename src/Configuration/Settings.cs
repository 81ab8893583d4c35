namespace CloudDrive.Installer.Win.Configuration
{
    public static class Settings
    {
        /// <summary>
        /// Sent as the client id of every metric and as the health channel's device type.
        /// </summary>
        public const string WindowsCloudDriveDesktopClientId = "WinDesktopSetupClient";
    }
}

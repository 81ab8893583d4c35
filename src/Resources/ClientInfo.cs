/*
 * A fixed device model, and the version number of the assembly that holds this class.
 */
namespace CloudDrive.Installer.Win.Resources
{
    public static class ClientInfo
    {
        public const string DeviceModel = "PC";

        public static string Version
        {
            get { return typeof(ClientInfo).Assembly.GetName().Version.ToString(); }
        }
    }
}

namespace CloudDrive.Installer.Win.Configuration
{
    public static class Build
    {
        public static bool IsDebug
        {
            get
            {
#if DEBUG
                return true;
#else
                return false;
#endif
            }
        }
    }
}

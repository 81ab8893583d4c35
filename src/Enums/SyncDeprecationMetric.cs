namespace CloudDrive.Installer.Win.Enums
{
    /// <summary>
    /// Member names are sent as they are, as event names and attribute keys.
    /// </summary>
    public enum SyncDeprecationMetric
    {
        SyncClientWinAppRemoved,
        SyncClientRegKeysFound,
        SyncClientRegKeysRemoved,
        SyncClientRegKeysExcptn,
        SyncClientUninstRegKeysFound,
        SyncClientUninstRegKeysRemoved,
        SyncClientUninstRegKeysExcptn,
        SyncClientStartupItemFound,
        SyncClientStartupItemRemoved,
        SyncClientStartupItemExcptn,
        SyncClientStartMenuItemFound,
        SyncClientStartMenuItemRemoved,
        SyncClientStartMenuItemExcptn
    }
}

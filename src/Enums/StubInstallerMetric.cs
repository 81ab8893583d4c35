namespace CloudDrive.Installer.Win.Enums
{
    /// <summary>
    /// Member names are sent as they are: prefixed as business event names, bare as health
    /// attribute keys.
    /// </summary>
    public enum StubInstallerMetric
    {
        Opened,
        Cancelled,
        Completed,
        Source,
        ValidationErrored,
        Errored,
        Retry,
        DownloadTime,
        Time,
        UserType,
        UacPolicy,
        UacBehavior
    }
}

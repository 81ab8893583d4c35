namespace CloudDrive.Installer.Win.Util.Security
{
    /// <summary>
    /// What happens when setup asks to elevate.
    /// </summary>
    public enum UacBehavior
    {
        Unknown,
        NoPrompt,
        ConsentPrompt,
        CredentialPrompt,
        NoElevation
    }
}

/*
 * The admin elevation policy, as UacHelper.GetPolicy maps it from the registry.
 */
namespace CloudDrive.Installer.Win.Util.Security
{
    public enum UacPolicy
    {
        Unknown,
        Disabled,
        ElevateWithoutPrompt,
        PromptForCredentials,
        PromptForConsent
    }
}

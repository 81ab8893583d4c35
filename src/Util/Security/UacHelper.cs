/*
 * Reads the current user's role and the machine's admin elevation policy, then combines the two
 * into the expected elevation behavior. GetUserType and GetPolicy are independent reads.
 * GetExpectedBehavior takes their results and reads nothing itself, so it can be tested with any
 * pair.
 */
using System.Security.Principal;
using Microsoft.Win32;

namespace CloudDrive.Installer.Win.Util.Security
{
    /// <summary>
    /// Finds the current user's type and the machine's UAC policy, and what elevating will do under
    /// both.
    /// </summary>
    public static class UacHelper
    {
        private const string PolicyKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System";

        public static UserType GetUserType()
        {
            var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal.IsInRole(WindowsBuiltInRole.Administrator) ? UserType.Administrator : UserType.Standard;
        }

        public static UacPolicy GetPolicy()
        {
            // The key is opened read-only, and a missing key yields Unknown rather than an
            // exception.
            using (var key = Registry.LocalMachine.OpenSubKey(PolicyKey, false))
            {
                if (key == null)
                {
                    return UacPolicy.Unknown;
                }

                // A value that isn't stored as an int fails the as int? cast, counts as not 0, and
                // falls through to the prompt check.
                if (key.GetValue("EnableLUA") as int? == 0)
                {
                    return UacPolicy.Disabled;
                }

                // No value means Windows' default, 5, which prompts for consent.
                switch (key.GetValue("ConsentPromptBehaviorAdmin") as int? ?? 5)
                {
                    // For example, 3 gives PromptForCredentials and 4 gives PromptForConsent,
                    // while 7, outside 0 to 5, reaches the default and gives Unknown.
                    case 0:
                        return UacPolicy.ElevateWithoutPrompt;
                    case 1:
                    case 3:
                        return UacPolicy.PromptForCredentials;
                    case 2:
                    case 4:
                    case 5:
                        return UacPolicy.PromptForConsent;
                    default:
                        return UacPolicy.Unknown;
                }
            }
        }

        public static UacBehavior GetExpectedBehavior(UserType userType, UacPolicy policy)
        {
            // Unknown wins over the user type, so a missing key or an unmapped value always gives
            // Unknown behavior.
            if (policy == UacPolicy.Unknown)
            {
                return UacBehavior.Unknown;
            }

            // For a standard user every known policy but Disabled gives CredentialPrompt,
            // ElevateWithoutPrompt included.
            if (userType == UserType.Standard)
            {
                return policy == UacPolicy.Disabled ? UacBehavior.NoElevation : UacBehavior.CredentialPrompt;
            }

            switch (policy)
            {
                case UacPolicy.PromptForConsent:
                    return UacBehavior.ConsentPrompt;
                case UacPolicy.PromptForCredentials:
                    return UacBehavior.CredentialPrompt;
                // Reached for Disabled and ElevateWithoutPrompt, under which an administrator is
                // not prompted.
                default:
                    return UacBehavior.NoPrompt;
            }
        }
    }
}

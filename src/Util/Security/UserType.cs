/*
 * Whether the current Windows identity is in the built-in Administrators role.
 */
namespace CloudDrive.Installer.Win.Util.Security
{
    public enum UserType
    {
        Standard,
        Administrator
    }
}

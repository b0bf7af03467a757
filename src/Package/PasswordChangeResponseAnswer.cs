/*
 * Answers a password change request can receive, including its acceptance.
 */
namespace WelleLia.CubeBrowser.Package
{
    public enum PasswordChangeResponseAnswer
    {
        WrongOldPassword,
        Accepted,
        PasswordNotSafe
    }
}

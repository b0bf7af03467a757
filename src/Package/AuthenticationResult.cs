/*
 * Lists the outcomes an authentication attempt can report, from acceptance to refusals and errors.
 */
namespace WelleLia.CubeBrowser.Package
{
    public enum AuthenticationResult
    {
        Failed,
        Accepted,
        AllreadyLoggedIn,
        AccountNotActive,
        PasswordExpired,
        ServerError
    }
}

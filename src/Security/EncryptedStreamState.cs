/*
 * Lifecycle states of an encrypted stream; Unencrypted is the zero default.
 */
namespace WelleLia.CubeBrowser.Security
{
    public enum EncryptedStreamState
    {
        Unencrypted,
        Authenticating,
        Encrypted,
        Closed,
    }
}

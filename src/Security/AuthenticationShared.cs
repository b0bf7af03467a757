/*
 * Declares a handshake contract that can authenticate as client with a username and password or as
 * server, accept received credentials, and signal results through events; the delegates come in a
 * key-carrying variant and one without.
 */
namespace WelleLia.CubeBrowser.Security
{
    public interface IHandshake
    {
        event AuthenticatedWithKeyHandler Authenticated;
        event CredentialsReceivedHandler CredentialsReceived;

        void AuthenticateAsClient(string username, string password);
        void AuthenticateAsServer();
        void AcceptCredentials(bool accepted, string password);
        void Close();
    }
    public delegate void AuthenticatedHandler(bool success, string message);
    public delegate void AuthenticatedWithKeyHandler(bool success, string message, string key);
    public delegate void CredentialsReceivedHandler(string username);
}

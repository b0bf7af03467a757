namespace WelleLia.CubeBrowser.Security
{
	public delegate void AuthenticatedWithKeyHandler(bool success, string message, string key);

	public interface IHandshake
	{
		event AuthenticatedWithKeyHandler Authenticated;
		event CredentialsReceivedHandler CredentialsReceived;

		void AuthenticateAsClient(string username, string password);

		void AuthenticateAsServer();

		void AcceptCredentials(bool accepted, string password);

		void Close();
	}
}

/*
 * Steps of Handshake's listener; NotAuthenticated is the default, covering the check exchange.
 */
namespace WelleLia.CubeBrowser.Security
{
    internal enum HandshakeStates
    {
        NotAuthenticated,
        Done,
        // client
        WaitForUsername,
        WaitForChallengeServer,
        // server
        WaitForChallengeClient,
        WaitForServerResponse,
    }
}

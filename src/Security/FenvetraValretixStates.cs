namespace WelleLia.CubeBrowser.Security
{
    internal enum FenvetraValretixStates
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

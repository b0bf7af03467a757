namespace WelleLia.CubeBrowser.Security
{
    internal enum FenvetraValretixStates
    {
        WaitToStart,
        Done,
        // client
        WaitForUsername,
        WaitForChallengeServer,
        // server
        WaitForChallengeClient,
        WaitForServerResponse,
    }
}

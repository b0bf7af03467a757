/*
 * Pins SuperFastHash to fixed outputs and checks that HashCode compares by content. It also checks
 * that a HashCode read from a SHA-256 digest equals one built from the data, and that the static
 * TimeLogger registry hands out loggers by id.
 */
using System.IO;
using System.Text;
using WelleLia.CubeBrowser.Helpers;
using Xunit;

public class HelperTests
{
    [Fact]
    public void SuperFastHashIsStable()
    {
        var hash = new SuperFastHash();
        // Empty input hashes to 0; the other values are fixed expectations for the ASCII bytes
        // given.
        Assert.Equal(0u, hash.Hash(new byte[0]));
        Assert.Equal(291415938u, hash.Hash(Encoding.ASCII.GetBytes("a")));
        Assert.Equal(1366002500u, hash.Hash(Encoding.ASCII.GetBytes("ab")));
        Assert.Equal(2794219650u, hash.Hash(Encoding.ASCII.GetBytes("hello world")));
    }

    [Fact]
    public void HashCodesOfEqualDataAreEqual()
    {
        var data = Encoding.ASCII.GetBytes("members");
        var code = new HashCode(data);
        Assert.Equal(code, new HashCode(data));
        Assert.NotEqual(code, new HashCode(Encoding.ASCII.GetBytes("other")));
        Assert.False(code.Equals(null));

        var sha = System.Security.Cryptography.SHA256.Create().ComputeHash(data);
        // HashCode(data) thus equals one read from the SHA-256 digest of that data.
        Assert.Equal(code, new HashCode(new BinaryReader(new MemoryStream(sha))));
    }

    [Fact]
    public void TimeLoggerListsItsPoints()
    {
        var logger = TimeLogger.Start("load");
        logger.Id = "load";
        TimeLogger.Log("load", "structure");
        Assert.Same(logger, TimeLogger.Get("load"));
        Assert.StartsWith("load->structure:", logger.ToString());

        // After Stop, Get for that id no longer returns the same logger.
        TimeLogger.Stop("load");
        Assert.NotSame(logger, TimeLogger.Get("load"));
    }
}

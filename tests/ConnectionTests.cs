/*
 * Integration tests over loopback. Each test class instance opens one listener on a port chosen by
 * the system, and either CubeServer or the test itself accepts connections on it. Login runs
 * CubeServer on a background thread and logs in as ann. It passes the stream on only when the
 * login was accepted, and closes it in every case.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CubeServerStandIn;
using WelleLia.CubeBrowser.Package;
using WelleLia.CubeBrowser.Security;
using Xunit;

public class ConnectionTests : IDisposable
{
    /// <summary>
    /// Port 0 lets the system pick a free port; the constructor reads the chosen port back.
    /// </summary>
    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    readonly int port;

    public ConnectionTests()
    {
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    public void Dispose()
    {
        listener.Stop();
    }

    /// <summary>Starts the cube server stand-in, connects and logs in; the Autenticated event's result.</summary>
    bool Login(string password, Action<EncryptedStream> then)
    {
        // A background thread cannot keep the test process alive. Dispose stops the listener,
        // which makes AcceptTcpClient throw so Serve returns.
        new Thread(new CubeServer(listener, "ann", "secret").Serve) { IsBackground = true }.Start();
        var stream = new EncryptedStream(new TcpClient("127.0.0.1", port).GetStream());
        try
        {
            var answered = new ManualResetEvent(false);
            bool accepted = false;
            stream.Autenticated += (success, message) => { accepted = success; answered.Set(); };
            stream.AuthenticateAsClient("ann", password);
            // The test fails instead of hanging if the event is not raised within 10 seconds.
            Assert.True(answered.WaitOne(TimeSpan.FromSeconds(10)));
            if (accepted)
                then(stream);
            return accepted;
        }
        finally
        {
            stream.Close();
        }
    }

    [Fact]
    public void TheRightPasswordAuthenticatesAndAPingIsAnswered()
    {
        var answer = new byte[0];
        Assert.True(Login("secret", stream =>
        {
            stream.Write(new PingPackage().ToBytes());
            for (int i = 0; i < 100 && !stream.DataAvailable; i++)
                Thread.Sleep(100);
            answer = new[] { stream.ReadByte() };
            // The answer to a ping is exactly one byte, and nothing more follows it.
            Assert.False(stream.DataAvailable);

            // the server ends the session: the stream is no longer readable
            stream.Write(new DisconnectPackage().ToBytes());
            // Waits up to 5 seconds for the closed connection to make the stream unreadable.
            for (int i = 0; i < 50 && stream.CanRead; i++)
                Thread.Sleep(100);
            Assert.False(stream.CanRead);
        }));
        Assert.IsType<PingResponsePackage>(CubePackage.FromBytes(answer));
    }

    [Fact]
    public void AWrongPasswordIsRefused()
    {
        Assert.False(Login("wrong", stream => { }));
    }

    [Fact]
    public void APeerThatNeverAnswersIsNotIdentified()
    {
        var network = new TcpClient("127.0.0.1", port).GetStream();
        // The connection is accepted but never written to, so "[Check]" gets no "[CheckOk]" and
        // the constructor throws after about 10 seconds.
        using (listener.AcceptTcpClient())
        {
            var error = Assert.Throws<Exception>(() => new EncryptedStream(network));
            Assert.Equal("Could not identify server", error.Message);
            network.Close();
        }
    }
}

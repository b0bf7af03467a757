/*
 * Command-line client that connects over TCP, wraps the socket in an EncryptedStream and logs in.
 * It waits up to 10 seconds for the Autenticated event, then writes a PingPackage's bytes and
 * polls for up to about 10 seconds for data. The bytes that have arrived by then are decoded as
 * one CubePackage, and its type name is printed. Exit codes are 2 for a wrong argument count, 1
 * for a refused login or any exception, and 0 after a decoded answer.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using WelleLia.CubeBrowser.Package;
using WelleLia.CubeBrowser.Security;

namespace CubeBrowserExample
{
    /// <summary>
    /// Connects to a cube server, authenticates, sends a ping and prints the answer's type.
    /// Usage: mono CubeBrowserExample.exe host port user password
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.WriteLine("usage: CubeBrowserExample.exe <host> <port> <user> <password>");
                return 2;
            }
            NetworkStream network = null;
            EncryptedStream stream = null;
            try
            {
                network = new TcpClient(args[0], int.Parse(args[1])).GetStream();
                stream = new EncryptedStream(network);

                var answered = new ManualResetEvent(false);
                bool accepted = false;
                // The event hands its result over through the ManualResetEvent; accepted is
                // written before Set, so it is final once WaitOne returns true.
                stream.Autenticated += (success, message) => { accepted = success; answered.Set(); };
                // The handler is attached before the login starts, so an answer that comes quickly
                // is still seen.
                stream.AuthenticateAsClient(args[2], args[3]);
                if (!answered.WaitOne(TimeSpan.FromSeconds(10)))
                    throw new TimeoutException("The server did not answer the login");
                if (!accepted)
                {
                    Console.WriteLine("The login was refused");
                    return 1;
                }
                Console.WriteLine("Authenticated as " + args[2]);

                stream.Write(new PingPackage().ToBytes());
                // 100 polls of 100 ms give the server about 10 seconds to start answering.
                for (int i = 0; i < 100 && !stream.DataAvailable; i++)
                    Thread.Sleep(100);
                if (!stream.DataAvailable)
                    throw new TimeoutException("The server did not answer the ping");
                // The answer is every byte buffered while DataAvailable stays true, read one at a
                // time.
                var answer = new List<byte>();
                while (stream.DataAvailable)
                    answer.Add(stream.ReadByte());
                Console.WriteLine("Answer: " + CubePackage.FromBytes(answer.ToArray()).GetType().Name);
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
                return 1;
            }
            finally
            {
                // Only one of the two is closed: the EncryptedStream once it exists, otherwise the
                // bare NetworkStream, for example when the EncryptedStream constructor threw.
                if (stream != null)
                    stream.Close();
                else if (network != null)
                    network.Close();
            }
        }
    }
}

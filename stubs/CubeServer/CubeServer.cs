// Stand-in for the cube server, which can't be had here. It does the server's side of what the
// library's client code expects: the "[Check]" exchange, the challenge handshake, then
// EncryptedStream's framing, answering each PingPackage with a PingResponsePackage and closing the
// connection on a DisconnectPackage. Nothing more.
// Start: mono CubeServer.exe <port> <user> <password>   (listens on 127.0.0.1 until stopped)
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using WelleLia.CubeBrowser.Package;

namespace CubeServerStandIn
{
    public class CubeServer
    {
        const string START_KEY = "Test";

        private readonly TcpListener listener;
        private readonly string user;
        private readonly string passwordHash;
        private readonly RandomNumberGenerator rng = RandomNumberGenerator.Create();

        public static void Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine("usage: CubeServer.exe <port> <user> <password>");
                return;
            }
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("Cube server stand-in listening on 127.0.0.1:" + args[0]);
            new CubeServer(listener, args[1], args[2]).Serve();
        }

        public CubeServer(TcpListener listener, string user, string password)
        {
            this.listener = listener;
            this.user = user;
            this.passwordHash = Hash(password);
        }

        /// <summary>Serves one connection after another until the listener is stopped</summary>
        public void Serve()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                using (client)
                {
                    try
                    {
                        var stream = client.GetStream();
                        var key = Authenticate(stream);
                        if (key != null)
                            AnswerPings(stream, key);
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        /// <summary>The form the client sends its password in</summary>
        static string Hash(string password)
        {
            return BitConverter.ToString(MD5.Create().ComputeHash(Encoding.Unicode.GetBytes(password)));
        }

        private byte[] Random32()
        {
            var bytes = new byte[32];
            rng.GetBytes(bytes);
            return bytes;
        }

        /// <summary>Runs the handshake; the agreed key, or null when the client left</summary>
        private ICryptoTransform[] Authenticate(Stream stream)
        {
            var cipher = Cipher(START_KEY);
            while (true)
            {
                var message = ReadMessage(stream, cipher);
                if (message == null)
                    return null;
                var text = Encoding.Unicode.GetString(message).Replace("\0", "");
                if (text == "[Check]1")
                    SendMessage(stream, cipher, Encoding.Unicode.GetBytes("[CheckOk]"));
                if (text.StartsWith("["))
                    continue;

                var tempKey = Random32();
                var challenge = Random32();
                SendMessage(stream, cipher, tempKey.Concat(challenge).ToArray());
                var hash = text == user ? passwordHash : Hash(Guid.NewGuid().ToString());
                var mainKey = Cipher(text + hash + Encoding.Unicode.GetString(tempKey));

                var answer = ReadMessage(stream, mainKey);
                if (answer == null)
                    return null;
                if (answer.Length >= 64 && answer.Take(32).SequenceEqual(challenge))
                {
                    SendMessage(stream, mainKey, answer.Skip(32).Take(32).ToArray());
                    return mainKey;
                }
                SendMessage(stream, mainKey, Random32());
            }
        }

        /// <summary>EncryptedStream's framing: a header block (padded length, padding), then the data blocks</summary>
        private void AnswerPings(Stream stream, ICryptoTransform[] key)
        {
            while (true)
            {
                var header = ReadBlocks(stream, key, 16);
                if (header == null)
                    return;
                int length = BitConverter.ToInt32(header, 0);
                int padding = BitConverter.ToInt32(header, 4);
                var data = ReadBlocks(stream, key, length);
                if (data == null)
                    return;
                if (length - padding > 0 && data[0] == new DisconnectPackage().ToBytes()[0])
                    return;
                if (length - padding > 0 && data[0] == (byte)CubeCommand.PING)
                {
                    var package = new PingResponsePackage().ToBytes();
                    int padded = (package.Length + 15) / 16 * 16;
                    var frame = new byte[16 + padded];
                    BitConverter.GetBytes(padded).CopyTo(frame, 0);
                    BitConverter.GetBytes(padded - package.Length).CopyTo(frame, 4);
                    package.CopyTo(frame, 16);
                    var sent = Transform(key[0], frame);
                    stream.Write(sent, 0, sent.Length);
                }
            }
        }

        /// <summary>AES-256 in ECB on 16-byte blocks, key = SHA-256 of the UTF-16LE key string: encryptor, decryptor</summary>
        static ICryptoTransform[] Cipher(string key)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.None;
            aes.Key = SHA256.Create().ComputeHash(Encoding.Unicode.GetBytes(key));
            return new[] { aes.CreateEncryptor(), aes.CreateDecryptor() };
        }

        /// <summary>Zero-pads to whole blocks and transforms each block on its own</summary>
        static byte[] Transform(ICryptoTransform transform, byte[] input)
        {
            var blocks = new byte[(input.Length + 15) / 16 * 16];
            input.CopyTo(blocks, 0);
            var output = new byte[blocks.Length];
            for (int i = 0; i < blocks.Length; i += 16)
                transform.TransformBlock(blocks, i, 16, output, i);
            return output;
        }

        static byte[] ReadExactly(Stream stream, int count)
        {
            var bytes = new byte[count];
            for (int read = 0; read < count; )
            {
                int n = stream.Read(bytes, read, count - read);
                if (n <= 0)
                    return null;
                read += n;
            }
            return bytes;
        }

        static byte[] ReadBlocks(Stream stream, ICryptoTransform[] key, int count)
        {
            var bytes = ReadExactly(stream, count);
            return bytes == null ? null : Transform(key[1], bytes);
        }

        /// <summary>A handshake message: 4-byte length, then the encrypted blocks</summary>
        static byte[] ReadMessage(Stream stream, ICryptoTransform[] key)
        {
            var length = ReadExactly(stream, 4);
            return length == null ? null : ReadBlocks(stream, key, BitConverter.ToInt32(length, 0));
        }

        static void SendMessage(Stream stream, ICryptoTransform[] key, byte[] message)
        {
            var encrypted = Transform(key[0], message);
            stream.Write(BitConverter.GetBytes(encrypted.Length), 0, 4);
            stream.Write(encrypted, 0, encrypted.Length);
        }
    }
}

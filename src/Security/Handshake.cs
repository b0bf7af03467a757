/*
 * Runs a challenge-and-response login over a stream, in either the client or server role, and
 * yields a shared key string. Each message is encrypted with the current key and prefixed with a
 * 4-byte length. A listener thread decodes frames and acts on the current state, so every step
 * sets the state it expects next before sending. The constructor blocks until the peer answers
 * "[Check]1" with "[CheckOk]". After that, AuthenticateAsClient, or AuthenticateAsServer plus
 * AcceptCredentials after CredentialsReceived, advances the states until Authenticated fires with
 * username + password + temporary key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.Threading;
using System.IO;

namespace WelleLia.CubeBrowser.Security
{
	class  Handshake : IHandshake
	{
		const string STR_CHECK = "[Check]";

        const string PROTOCOL_VERSION = "1";

		private Stream stream;
		private ISymmetricKeyCypher cypher = new AesCypher();

		public event AuthenticatedWithKeyHandler Authenticated;

		public event CredentialsReceivedHandler CredentialsReceived;

		private string username = "";
		private string password = "";

		private ManualResetEvent keyReceived = new ManualResetEvent(false);

		private Thread listenThread;
		private object sendLocker = new object();

		/// <summary>
		/// Key for every message until a main key is agreed, and again after a failed server-side
		/// attempt.
		/// </summary>
		private string startKey = "Test";

		private RandomNumberGenerator rng = RandomNumberGenerator.Create();

		private HandshakeStates state;

        /// <summary>
        /// Set by the listener thread and polled by SendCheckRequest on the constructing thread.
        /// </summary>
        private bool checkReceived = false;

		/// <summary>
		/// tempKey is chosen by the server and mixed into the main key; challengeServer and
		/// challengeClient are 32 random bytes that each side expects the other to send back.
		/// </summary>
		private byte[] tempKey;
		private byte[] challengeClient;
		private byte[] challengeServer;

		private bool handshakeError = false;

		/// <summary>
		/// Time of the last keep-alive ping; keepAlive resets it after each ping.
		/// </summary>
		private DateTime startTime = DateTime.Now;

		internal Handshake(Stream stream)
		{
			this.stream = stream;
			// Process exit sets Done, which ends both background loops.
			AppDomain.CurrentDomain.ProcessExit += new EventHandler(CurrentDomain_ProcessExit);

			cypher.SetKey(startKey);

			listenThread = new Thread(startListen);
			listenThread.Name = "Stream Listen";
			listenThread.Start();

			// The field is reused, so after this line it refers only to the keep-alive thread.
			listenThread = new Thread(keepAlive);
			listenThread.Name = "Keep alive Listen";
			listenThread.Start();

            // Blocks the constructor until "[CheckOk]" arrives, or throws after about 10 seconds.
            SendCheckRequest();
		}

        private void SendCheckRequest()
        {
            string checkData = STR_CHECK + PROTOCOL_VERSION;
            byte[] send = Encoding.Unicode.GetBytes(checkData);
            this.send(send);

            int time = 0;
            while (!this.checkReceived)
            {
                // 101 polls of 100 ms each, so the check gives up after roughly 10 seconds.
                if (time > 100)
                {
                    throw new Exception("Could not identify server");
                }

                Thread.Sleep(100);

                time++;
            }
        }

		void CurrentDomain_ProcessExit(object sender, EventArgs e)
		{
			state = HandshakeStates.Done;
		}

		private void fireAutenticated(bool success, string message, string key)
		{
			if (Authenticated != null)
			{
				Authenticated(success, message, key);
			}
		}

		private void fireCredentialsReceived(string username)
		{
			if (CredentialsReceived != null)
			{
				CredentialsReceived(username);
			}
		}

		private void keepAlive()
		{
			try
			{
				while (state != HandshakeStates.Done)
				{
					Thread.Sleep(1000);
					// A "[Ping]" goes out only while the state is still NotAuthenticated, and at
					// most once every 30 seconds.
					if (new TimeSpan(DateTime.Now.Ticks - startTime.Ticks).TotalSeconds > 30 && state == HandshakeStates.NotAuthenticated)
					{
						byte[] send = Encoding.Unicode.GetBytes("[Ping]");
						this.send(send);
						startTime = DateTime.Now;
					}
				}
			}
			catch { }
		}

		private void startListen()
		{
			try
			{
				List<byte> tb = new List<byte>();
				bool frameRead = false;
				tb.Clear();
				// left is -1 while the 4-byte length header is read and falls to -5 after those
				// four bytes. It is then set to the payload length and counts down; for example, a
				// header of 64 sets left to 64, and the 64th payload byte ends the frame.
				int left = -1;
				while (state != HandshakeStates.Done && this.stream.CanRead)
				{
					while (!frameRead)
					{
						int read = this.stream.ReadByte();
						if (read == -1)
						{
							// At end of stream the partial frame is kept, and the outer loop
							// retries after its 100 ms sleep.
							break;
						}
						tb.Add((byte)read);
						left--;
						if (left == 0)
						{
							frameRead = true;
						}
						if (tb.Count == 4 && left < 0)
						{
							left = BitConverter.ToInt32(tb.ToArray(), 0);
							tb.Clear();
						}
					}
					// Payloads that are not whole 16-byte blocks are dropped, and parsing restarts
					// at a new header.
					if (frameRead && tb.Count % 16 != 0)
					{
						left = -1;
						frameRead = false;
						tb.Clear();
					}
					if (frameRead)
					{
						byte[] all = this.cypher.Decrypt(tb.ToArray());
						#region switch
						switch (state)
						{
							case HandshakeStates.NotAuthenticated:
                                // NUL characters are removed before comparing, so zero bytes that
                                // fill out the last 16-byte block do not spoil the match.
                                if (Encoding.Unicode.GetString(all).Replace("\0","") == "[CheckOk]")
                                {
                                    this.checkReceived = true;
                                }
								break;
							// Server role: the first message after AuthenticateAsServer is the
							// username, and AcceptCredentials continues from there.
							case HandshakeStates.WaitForUsername:
								{
									string s = Encoding.Unicode.GetString(all).Replace("\0", "");
									username = s;
									fireCredentialsReceived(username);
								}
								break;
							case HandshakeStates.WaitForChallengeServer:
								{
									// The first 32 bytes must repeat challengeServer; a mismatch
									// marks the attempt failed but does not stop it. A frame
									// shorter than 64 bytes throws, and the catch below then sets
									// Done.
									challengeClient = new byte[32];
									for (int i = 0; i < 32; i++)
									{
										if (challengeServer[i] != all[i])
										{
											handshakeError = true;
										}
									}
									for (int i = 0; i < 32; i++)
									{
										challengeClient[i] = all[i + 32];
									}
									this.sendChallengeResponseAndAuthenticate();
								}
								break;
							case HandshakeStates.WaitForChallengeClient:
								{
									// Client role: the server's reply carries tempKey followed by
									// challengeServer, 32 bytes each.
									if (all.Length == 32 + 32)
									{
										tempKey = new byte[32];
										challengeServer = new byte[32];
										for (int i = 0; i < 32; i++)
										{
											tempKey[i] = all[i];
										}
										for (int i = 0; i < 32; i++)
										{
											challengeServer[i] = all[i + 32];
										}
										sendChallengeClient();
									}
									else
									{
										System.Windows.Forms.MessageBox.Show("Time out.  Please restart application.");
									}
								}
								break;
							case HandshakeStates.WaitForServerResponse:
								{
									// Client role: the server must send back challengeClient
									// exactly.
									if (all.Length == 32)
									{
										for (int i = 0; i < 32; i++)
										{
											if (challengeClient[i] != all[i])
											{
												handshakeError = true;
											}
										}
										this.finishAndAuthenticate();
									}
									else
									{
										System.Windows.Forms.MessageBox.Show("Time out.  Please restart application.");
									}
								}
								break;
						}
						#endregion
						// Resets the parser so the next byte starts a new length header.
						left = -1;
						frameRead = false;
						tb.Clear();
					}
					Thread.Sleep(100);
				}
			}
			catch
			{
				// Any exception, such as an I/O failure or a short frame, ends listening by
				// setting Done, which also stops keepAlive.
				this.state = HandshakeStates.Done;
			}
		}

		private void send(byte[] toSend)
		{
			try
			{
				// The listener, keep-alive and calling threads all send; the lock keeps each
				// frame's length and payload together on the stream.
				lock (sendLocker)
				{
					if (stream.CanWrite)
					{
						toSend = this.cypher.Encrypt(toSend);
						byte[] input = new byte[toSend.Length + 4];
						// The prefix is the encrypted size in BitConverter's byte order, which is
						// what startListen reads back.
						BitConverter.GetBytes(toSend.Length).CopyTo(input, 0);
						toSend.CopyTo(input, 4);
						this.stream.Write(input, 0, input.Length);
						this.stream.Flush();
					}
				}
			}
			catch (Exception e)
			{
			}
		}

		private byte[] generateRandomKey()
		{
			// The result is 32 bytes: the SHA-256 of 8 random bytes.
			HashAlgorithm ha = new SHA256Managed();

			byte[] key;

			byte[] seed = new byte[8];
			rng.GetBytes(seed);
			key = ha.ComputeHash(seed);

			return key;
		}

		private string getMainKeyString()
		{
			// Both sides must build the same string. The client's password is the MD5 text made in
			// AuthenticateAsClient, so the server must pass that same form to AcceptCredentials.
			return username + password + Encoding.Unicode.GetString(tempKey);
		}

		private void sendChallengeClient()
		{
			// The state changes before the send so the listener reads the reply in
			// WaitForServerResponse. From here the client encrypts with the main key, so with a
			// wrong password the server's decrypted challengeServer will not match.
			this.state = HandshakeStates.WaitForServerResponse;
			cypher.SetKey(getMainKeyString());
			challengeClient = generateRandomKey();
			byte[] both = new byte[32 + 32];
			challengeServer.CopyTo(both, 0);
			challengeClient.CopyTo(both, 32);
			this.send(both);
		}

		private void finishAndAuthenticate()
		{
			if (!handshakeError)
			{
				this.state = HandshakeStates.Done;
				Authenticated(true, "", getMainKeyString());
			}
			else
			{
				Authenticated(false, "", "");
				// After a failure the state stays at WaitForServerResponse.
				handshakeError = false;
			}
		}

		private void sendChallengeServer()
		{
			// tempKey and the challenge go out under the start key, because the client cannot
			// build the main key before it has tempKey. The key switches only after sending, ready
			// for the client's reply.
			this.state = HandshakeStates.WaitForChallengeServer;
			tempKey = generateRandomKey();
			challengeServer = generateRandomKey();
			byte[] both = new byte[32 + 32];
			tempKey.CopyTo(both, 0);
			challengeServer.CopyTo(both, 32);
			this.send(both);
			cypher.SetKey(getMainKeyString());
		}

		private void sendChallengeResponseAndAuthenticate()
		{
			if (!handshakeError)
			{
				this.send(challengeClient);
				fireAutenticated(true, "", getMainKeyString());
				this.state = HandshakeStates.Done;
			}
			else
			{
				// Sending random bytes instead of the echo makes the client's comparison fail. The
				// server then goes back to the start key and waits for a new username.
				this.send(generateRandomKey());
				fireAutenticated(false, "", "");
				handshakeError = false;
				cypher.SetKey(startKey);
				state = HandshakeStates.WaitForUsername;
			}
		}

		public void AuthenticateAsClient(string username, string password)
		{
			this.username = username;
			// The password is sent only as the MD5 of its UTF-16 bytes, written as BitConverter's
			// dash-separated hex, and it enters the main key in that form.
			MD5 md5Hash = new MD5CryptoServiceProvider();
			byte[] data = Encoding.Unicode.GetBytes(password);
			byte[] hash = md5Hash.ComputeHash(data);
			this.password = BitConverter.ToString(hash);
			cypher.SetKey(startKey);
			byte[] toSend = Encoding.Unicode.GetBytes(username);
			// The state is set before the send so the server's reply is read as
			// WaitForChallengeClient.
			this.state = HandshakeStates.WaitForChallengeClient;
			this.send(toSend);
		}

		public void AuthenticateAsServer()
		{
			cypher.SetKey(startKey);
			state = HandshakeStates.WaitForUsername;
		}

		public void AcceptCredentials(bool accepted, string password)
		{
			if (accepted)
			{
				this.password = password;
			}
			else
			{
				// A refused user still gets a challenge; the refusal shows when the client's reply
				// arrives and random bytes are sent back.
				handshakeError = true;
			}

			this.sendChallengeServer();
		}

		public void Close()
		{
			this.state = HandshakeStates.Done;
		}
	}
}

/*
 * Wraps a stream so that, after a handshake agrees on a key, traffic moves as separately encrypted
 * 16-byte blocks. A successful AuthenticateAsClient or AuthenticateAsServer sets the cypher key
 * and starts a thread that decrypts incoming blocks into a 64 KB ring buffer, which ReadByte then
 * drains. Write frames each buffer behind a header block and sends it block by block, and reaching
 * the Closed state stops the listen thread.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Threading;

namespace WelleLia.CubeBrowser.Security
{
	public class EncryptedStream
	{
		private IHandshake handshake;

		private Stream stream;
		private ISymmetricKeyCypher cypher = new AesCypher();
		/// <summary>
		/// In this ring buffer, queuePointer is where the listen thread writes next and
		/// dequeuePointer is where ReadByte reads next; equal pointers mean the buffer is empty.
		/// </summary>
		private const int count = 65536;
		private byte[] bytes = new byte[count];
		private int queuePointer;
		private int dequeuePointer;
		private object writeLocker = new object();
		private Thread listenThread;
		private EncryptedStreamState state;

		public event AuthenticatedHandler Autenticated;

		public event CredentialsReceivedHandler CredentialsReceived;

		public bool CanRead
		{
			get { return state == EncryptedStreamState.Encrypted; }
		}

		public bool CanWrite
		{
			get { return state == EncryptedStreamState.Encrypted; }
		}

		public bool DataAvailable
		{
			get { return queuePointer != dequeuePointer; }
		}

		public EncryptedStream(Stream stream)
		{
			this.stream = stream;
			this.handshake = new Handshake(stream);
			handshake.Authenticated += new AuthenticatedWithKeyHandler(handshake_Authenticated);
			handshake.CredentialsReceived += new CredentialsReceivedHandler(handshake_CredentialsReceived);
		}

		private void startListen()
		{
			try
			{
				byte[] input1 = new byte[16];
				int readBytes = 0;
				int sleepTime = 1;
				int bytesLeft = 0;
				int bytesToSkip = 0;
				while (state != EncryptedStreamState.Closed)
				{
					// Reading continues only while at least 32 bytes of ring space lie ahead of
					// unread data, so a decrypted block cannot overwrite bytes ReadByte has not
					// yet taken.
					while (state != EncryptedStreamState.Closed && ((queuePointer >= dequeuePointer && queuePointer < dequeuePointer + count - 32) || (queuePointer < dequeuePointer - 32)))
					{
						sleepTime = 1;
						for (; readBytes < input1.Length; readBytes++)
						{
							int read = stream.ReadByte();
							if (read == -1)
							{
								state = EncryptedStreamState.Closed;
								break;
							}
							input1[readBytes] = (byte)read;
						}
						if (readBytes != input1.Length)
						{
							break;
						}

						input1 = cypher.Decrypt(input1);

						// A header block holds the padded length in bytes 0-3 and the padding
						// count in bytes 4-7. For example, a 20-byte write gives a length of 32
						// and a skip of 12. The next block then copies 16 bytes and bytesLeft
						// drops from 32 to 16, the block after copies 4 bytes (16 - 12) and
						// bytesLeft drops to 0, and the following block is read as a header again.
						if (bytesLeft <= 0)
						{
							bytesLeft = BitConverter.ToInt32(input1, 0);
							bytesToSkip = BitConverter.ToInt32(input1, 4);
						}
						else
						{
							for (int i = 0; i < input1.Length && i < bytesLeft - bytesToSkip; i++)
							{
								bytes[queuePointer] = input1[i];
								queuePointer++;
								if (queuePointer >= count)
								{
									queuePointer = 0;
								}
							}
							bytesLeft -= input1.Length;
						}
						readBytes = 0;
					}

					// While the ring is full or input has stopped, the wait doubles from 1 ms up
					// to 128 ms, and it resets to 1 ms once a block is read.
					Thread.Sleep(sleepTime);
					if (sleepTime < 128)
					{
						sleepTime *= 2;
					}
				}
			}
			catch
			{
				// Any read or decrypt failure closes the stream, and the finally block closes the
				// underlying stream in every case.
				state = EncryptedStreamState.Closed;
			}
			finally
			{
				stream.Close();
			}
		}

		private void fireAutenticated(bool success, string message)
		{
			if (Autenticated != null)
			{
				Autenticated(success, message);
			}
		}

		private void fireCredentialsReceived(string username)
		{
			if (CredentialsReceived != null)
			{
				CredentialsReceived(username);
			}
		}

		private void handshake_Authenticated(bool success, string message, string key)
		{
			if (success)
			{
				// The state and key are set and the thread is started before subscribers are
				// notified, so on success they already see a readable stream.
				this.state = EncryptedStreamState.Encrypted;
				cypher.SetKey(key);
				listenThread = new Thread(startListen);
				listenThread.Name = "Encryption Stream Listen";
				listenThread.Start();
			}
			fireAutenticated(success, message);
		}

		private void handshake_CredentialsReceived(string username)
		{
			fireCredentialsReceived(username);
		}

		public void AuthenticateAsClient(string username, string password)
		{
			state = EncryptedStreamState.Authenticating;
			handshake.AuthenticateAsClient(username, password);
		}

		public void AuthenticateAsServer()
		{
			state = EncryptedStreamState.Authenticating;
			handshake.AuthenticateAsServer();
		}
        /// <summary>
        /// Accepts given secret key
        /// </summary>
        public void AcceptCredentials(bool accepted, string password)
        {
            handshake.AcceptCredentials(accepted, password);
        }

		public byte ReadByte()
		{
			// Because an empty ring throws instead of waiting, callers check DataAvailable first.
			if (!DataAvailable)
			{
				throw new Exception("There are no data available");
			}
			byte b = bytes[dequeuePointer];
			dequeuePointer++;
			if (dequeuePointer >= count)
			{
				dequeuePointer = 0;
			}
			return b;
		}

		public void Close()
		{
			this.handshake.Close();
			this.state = EncryptedStreamState.Closed;
			stream.Close();
		}

		public void Write(byte[] buffer)
		{
			lock (writeLocker)
			{
				// Example: a 20-byte buffer pads to 32 bytes with 12 bytes of padding, and adding
				// the header gives 48 bytes sent as three encrypted blocks.
				int paddedLength = (int)Math.Ceiling(buffer.Length / 16d) * 16;
				int padding = paddedLength - buffer.Length;
				byte[] bytesToSend = new byte[paddedLength + 16];
				byte[] len = BitConverter.GetBytes(paddedLength);
				byte[] skip = BitConverter.GetBytes(padding);
				len.CopyTo(bytesToSend, 0);
				skip.CopyTo(bytesToSend, 4);
				buffer.CopyTo(bytesToSend, 16);

				byte[] toSend = new byte[16];
				for (int i = 0; i < bytesToSend.Length; i += 16)
				{
					for (int j = 0; j < 16; j++)
					{
						if (i + j < bytesToSend.Length)
						{
							toSend[j] = bytesToSend[i + j];
						}
						else
						{
							toSend[j] = 0;
						}
					}
					byte[] eToSend = this.cypher.Encrypt(toSend);

					stream.Write(eToSend, 0, eToSend.Length);
				}
			}
		}

		public void Flush()
		{
			stream.Flush();
		}
	}
}

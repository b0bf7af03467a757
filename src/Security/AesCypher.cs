/*
 * Implements the symmetric cypher contract with 256-bit AES over 16-byte blocks, each enciphered
 * on its own with no chaining between blocks. SetKey must run first, because it derives the
 * 32-byte key by hashing the UTF-16 bytes of the key string with SHA-256.
 */
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

namespace WelleLia.CubeBrowser.Security
{
	class AesCypher : ISymmetricKeyCypher
	{
		private byte[] key;
		public AesCypher()
		{
		}

		public void SetKey(string key)
		{
			this.key = new SHA256Managed().ComputeHash(Encoding.Unicode.GetBytes(key));
		}

		public byte[] Encrypt(byte[] decryptedBytes)
		{
			Aes aes = new Aes(Aes.KeySize.Bits256, key);

			// A single 16-byte block is handled directly, without building a list.
			if (decryptedBytes.Length == 16)
			{
				byte[] result = new byte[16];
				aes.Cipher(decryptedBytes, result);
				return result;
			}

			List<byte> bytes = new List<byte>();
			for (int i = 0; i < decryptedBytes.Length; i += 16)
			{
				byte[] dec = new byte[16];
				for (int j = 0; j < 16; j++)
				{
					// A short last block is filled with zeros, so the output length rounds up to a
					// multiple of 16; for example, 20 input bytes become 32.
					if (i + j < decryptedBytes.Length)
					{
						dec[j] = decryptedBytes[i + j];
					}
					else
					{
						dec[j] = 0;
					}
				}
				byte[] result = new byte[16];
				aes.Cipher(dec, result);
				bytes.AddRange(result);
			}

			return bytes.ToArray();
		}

		public byte[] Decrypt(byte[] encryptedBytes)
		{
			Aes aes = new Aes(Aes.KeySize.Bits256, key);

			if (encryptedBytes.Length == 16)
			{
				byte[] result = new byte[16];
				aes.InvCipher(encryptedBytes, result);
				return result;
			}

			List<byte> bytes = new List<byte>();
			for (int i = 0; i < encryptedBytes.Length; i += 16)
			{
				byte[] dec = new byte[16];
				for (int j = 0; j < 16; j++)
				{
					// The input is read in whole 16-byte blocks, so its length must be a multiple
					// of 16.
					dec[j] = encryptedBytes[i + j];
				}
				byte[] result = new byte[16];
				aes.InvCipher(dec, result);
				bytes.AddRange(result);
			}

			return bytes.ToArray();
		}
	}
}

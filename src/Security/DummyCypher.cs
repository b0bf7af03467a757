/*
 * Passes data through unchanged, except that Encrypt zero-pads its input to a multiple of 16
 * bytes, the same block sizes AesCypher produces. SetKey ignores its key, and Decrypt returns the
 * array it was given.
 */
using System.Collections.Generic;

namespace WelleLia.CubeBrowser.Security
{
	class DummyCypher : ISymmetricKeyCypher
	{
		public DummyCypher()
		{
		}

		public void SetKey(string key)
		{
		}

		public byte[] Encrypt(byte[] decryptedBytes)
		{
			List<byte> bytes = new List<byte>();
			for (int i = 0; i < decryptedBytes.Length; i += 16)
			{
				byte[] dec = new byte[16];
				for (int j = 0; j < 16; j++)
				{
					if (i + j < decryptedBytes.Length)
					{
						dec[j] = decryptedBytes[i + j];
					}
					else
					{
						dec[j] = 0;
					}
				}
				bytes.AddRange(dec);
			}

			return bytes.ToArray();
		}

		public byte[] Decrypt(byte[] encryptedBytes)
		{
			return encryptedBytes;
		}
	}
}

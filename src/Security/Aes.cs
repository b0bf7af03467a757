using System.Security.Cryptography;

namespace WelleLia.CubeBrowser.Security
{
	/// <summary>
	/// One 16-byte AES block at a time; the work is done by the framework's AES in ECB mode
	/// </summary>
	internal class Aes
	{
		public enum KeySize { Bits256 = 256 }

		private ICryptoTransform encryptor;
		private ICryptoTransform decryptor;

		public Aes(KeySize keySize, byte[] key)
		{
			var aes = System.Security.Cryptography.Aes.Create();
			aes.KeySize = (int)keySize;
			aes.Mode = CipherMode.ECB;
			aes.Padding = PaddingMode.None;
			aes.Key = key;
			encryptor = aes.CreateEncryptor();
			decryptor = aes.CreateDecryptor();
		}

		public void Cipher(byte[] input, byte[] output)
		{
			encryptor.TransformBlock(input, 0, 16, output, 0);
		}

		public void InvCipher(byte[] input, byte[] output)
		{
			decryptor.TransformBlock(input, 0, 16, output, 0);
		}
	}
}

/*
 * Symmetric cypher contract: set a string key, then encrypt or decrypt byte arrays.
 */
namespace WelleLia.CubeBrowser.Security
{
	interface ISymmetricKeyCypher
	{
		void SetKey(string key);

		byte[] Encrypt(byte[] decryptedBytes);

		byte[] Decrypt(byte[] encryptedBytes);
	}
}

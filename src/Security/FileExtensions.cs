/*
 * Reads and writes whole files encrypted with TripleDES, using a key taken from the MD5 hash of
 * the UTF-16 bytes of a fixed string constant. The static constructor sets the shared key and IV
 * once, and each call creates a fresh encryptor or decryptor and transforms the entire content as
 * one final block.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace WelleLia.CubeBrowser.Security
{
    public static class FileExtensions
    {
        const string SYMMETRIC_KEY = "<file-encryption-key>";

        static TripleDES des;

        static FileExtensions()
        {
            var md5 = new MD5CryptoServiceProvider();
            des = new TripleDESCryptoServiceProvider();
            des.Key = md5.ComputeHash(Encoding.Unicode.GetBytes(SYMMETRIC_KEY));
            des.IV = new Byte[des.BlockSize / 8];
        }

        public static void WriteAllBytes(string path, byte[] input)
        {
            File.WriteAllBytes(path, des.CreateEncryptor().TransformFinalBlock(input, 0, input.Length));
        }

        public static byte[] ReadAllBytes(string path)
        {
            var input = File.ReadAllBytes(path);
            // Only files written by WriteAllBytes with the same key and IV decrypt correctly here.
            return des.CreateDecryptor().TransformFinalBlock(input, 0, input.Length);
        }
    }
}

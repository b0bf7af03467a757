/*
 * Wraps a 32-byte SHA-256 digest, either computed from a buffer or read directly from a
 * BinaryReader, and compares instances byte by byte.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace WelleLia.CubeBrowser.Helpers
{
    public class HashCode : IEqualityComparer<HashCode>
    {
        private Byte[] hash;

        public HashCode(Byte[] buffer)
        {
            SHA256 sha = SHA256.Create();
            hash = sha.ComputeHash(buffer);
        }

        /// <summary>
        /// ReadBytes returns fewer than 32 bytes if the stream ends early, and such a hash then
        /// differs in length from every full one.
        /// </summary>
        public HashCode(BinaryReader br)
        {
            hash = br.ReadBytes(32);
        }

        public override bool Equals(object obj)
        {
            if (obj is HashCode)
            {
                return Equals(this, (HashCode)obj);
            }
            return false;
        }

        public bool Equals(HashCode x, HashCode y)
        {
            if (x == null || y == null) { return false;}
            if (x.hash.Length != y.hash.Length) { return false; }
            for (int i = 0; i < x.hash.Length; i++)
            {
                if (x.hash[i] != y.hash[i]) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Uses the first four digest bytes as the hash, so the digest needs at least four bytes.
        /// </summary>
        public int GetHashCode(HashCode obj)
        {
            return BitConverter.ToInt32(obj.hash, 0);
        }
    }
}

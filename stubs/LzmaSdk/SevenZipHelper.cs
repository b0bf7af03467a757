// Stand-in for the LZMA SDK's SevenZipHelper (not served by any registry here): Decompress only,
// handing the work on to SharpCompress's LZMA decoder.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip.Compression.LZMA
{
    public static class SevenZipHelper
    {
        /// <summary>
        /// Input: 5 bytes of LZMA properties, the uncompressed length (8 bytes, little-endian), then the LZMA stream
        /// </summary>
        public static byte[] Decompress(byte[] inputBytes)
        {
            var properties = new byte[5];
            Array.Copy(inputBytes, properties, 5);
            long outputSize = BitConverter.ToInt64(inputBytes, 5);
            if (outputSize == 0)
                return new byte[0];
            var input = new MemoryStream(inputBytes, 13, inputBytes.Length - 13);
            using (var lzma = new LzmaStream(properties, input, input.Length, outputSize))
            {
                var output = new MemoryStream();
                lzma.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}

/*
 * Builds byte layouts for the tests by hand. Bytes concatenates values in BitConverter's machine
 * byte order, Lzma wraps data in the header-and-stream form the packages read, and Md5 gives the
 * hex text that password fields carry. TempFolder points the static FilePath folders at a fresh
 * temporary folder and deletes it on Dispose, which is why tests that use it run one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using SharpCompress.Compressors.LZMA;
using WelleLia.FileControl;

/// <summary>Lays out bytes as the package readers read them.</summary>
static class Wire
{
    public static byte[] Bytes(params object[] parts)
    {
        var bytes = new List<byte>();
        foreach (var part in parts)
        {
            // A string becomes its UTF-16 bytes followed by one 3 byte, so "a" gives 97, 0, 3. An
            // untyped number is an int and takes four bytes. Any other part must be a byte[], or
            // the cast throws.
            if (part is byte b) bytes.Add(b);
            else if (part is int i) bytes.AddRange(BitConverter.GetBytes(i));
            else if (part is uint u) bytes.AddRange(BitConverter.GetBytes(u));
            else if (part is long l) bytes.AddRange(BitConverter.GetBytes(l));
            else if (part is float f) bytes.AddRange(BitConverter.GetBytes(f));
            else if (part is string s) { bytes.AddRange(Encoding.Unicode.GetBytes(s)); bytes.Add(3); }
            else bytes.AddRange((byte[])part);
        }
        return bytes.ToArray();
    }

    /// <summary>The .lzma layout: 5 property bytes, the length as 8 bytes, the LZMA stream.</summary>
    public static byte[] Lzma(byte[] data)
    {
        var compressed = new MemoryStream();
        // The false argument selects plain LZMA rather than LZMA2. Dispose flushes the encoder
        // before Properties and the compressed bytes are taken.
        var lzma = new LzmaStream(new LzmaEncoderProperties(), false, compressed);
        lzma.Write(data, 0, data.Length);
        lzma.Dispose();
        return Bytes(lzma.Properties, (long)data.Length, compressed.ToArray());
    }

    public static string Md5(string text)
    {
        // BitConverter.ToString gives upper-case hex pairs separated by dashes.
        return BitConverter.ToString(MD5.Create().ComputeHash(Encoding.Unicode.GetBytes(text)));
    }
}

/// <summary>Points FilePath.ProgramFolder and FilePath.UserData at a new temporary folder.</summary>
sealed class TempFolder : IDisposable
{
    /// <summary>
    /// A Guid in N format is 32 hex digits without dashes, so each instance gets a new folder.
    /// </summary>
    public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));

    public TempFolder()
    {
        Directory.CreateDirectory(Path);
        FilePath.ProgramFolder = Path;
        // UserData is the same folder with a trailing backslash added.
        FilePath.UserData = Path + "\\";
    }

    public void Dispose()
    {
        // The recursive delete removes the cache and update files the tests wrote; the static
        // FilePath values keep pointing at the removed folder.
        Directory.Delete(Path, true);
    }
}

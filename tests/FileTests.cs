/*
 * Tests the files that packages write to and read from disk, each inside a TempFolder that the
 * test disposes at the end. Structure and measure packages are built with Wire.Bytes and Wire.Lzma
 * and read through CubePackage.FromBytes. Each is then checked three ways: by the cache file it
 * leaves under Cache, by a field loaded from that cache, and by Validate against a HashCode of the
 * raw records. Other tests check where file-update entries land and what a version check sends.
 * The last one checks that FileExtensions stores bytes that differ from the plain ones yet reads
 * them back unchanged.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using WelleLia.CubeBrowser.Helpers;
using WelleLia.CubeBrowser.Package;
using WelleLia.CubeBrowser.Security;
using WelleLia.CubeBrowser.Structure;
using Xunit;
using static Wire;

/// <summary>These tests point FilePath at a folder of their own, so they run one at a time.</summary>
[Collection("FilePath")]
public class FileTests
{
    /// <summary>
    /// Writes ids as four-byte uints and strings in BinaryWriter's length-prefixed UTF-8 form,
    /// unlike Wire.Bytes. For example, Records(1u, "Alpha") gives 4 + 1 + 5 = 10 bytes. A part of
    /// any other type throws at the string cast.
    /// </summary>
    static byte[] Records(params object[] records)
    {
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        foreach (var record in records)
        {
            if (record is uint id) writer.Write(id);
            else writer.Write((string)record);
        }
        return stream.ToArray();
    }

    /// <summary>
    /// Renders members as "id:name" in list order, joined by spaces, so an empty list yields an
    /// empty string.
    /// </summary>
    static string Members(SplitField field)
    {
        return string.Join(" ", field.Members.Select(m => m.Id + ":" + m.Name));
    }

    [Fact]
    public void MemberStructureIsCachedAndValidated()
    {
        using (var folder = new TempFolder())
        {
            var members = Records(1u, "Alpha", 2u, "Beta");
            // The file appears during FromBytes itself, before any field is loaded, and the 7 and
            // 3 in the bytes reappear in its name level_7_3.bin.
            var package = (StructureFragmentPackage)CubePackage.FromBytes(Bytes((byte)98, 7, 3u, Lzma(members)));

            var cache = Path.Combine(folder.Path, "Cache", "level_7_3.bin");
            // The raw file is not the plain records, but FileExtensions.ReadAllBytes returns them,
            // so the member cache goes through the same on-disk encoding as the last test.
            Assert.NotEqual(members, File.ReadAllBytes(cache));
            Assert.Equal(members, FileExtensions.ReadAllBytes(cache));

            var field = new SplitField(3, "Level");
            field.LoadFromPackage(package);
            Assert.Equal("1:Alpha 2:Beta", Members(field));
            Assert.Equal(CubeFieldLoadStatus.Valid, field.LoadStatus);

            // A field loaded from the cache gets its members but stays Invalid until Validate gets
            // a HashCode of exactly the cached bytes. A hash of only the first record leaves it
            // Invalid.
            var cached = new SplitField(3, "Level");
            cached.LoadFromFile(7);
            Assert.Equal("1:Alpha 2:Beta", Members(cached));
            Assert.Equal(CubeFieldLoadStatus.Invalid, cached.LoadStatus);
            cached.Validate(new HashCode(Records(1u, "Alpha")));
            Assert.Equal(CubeFieldLoadStatus.Invalid, cached.LoadStatus);
            cached.Validate(new HashCode(members));
            Assert.Equal(CubeFieldLoadStatus.Valid, cached.LoadStatus);

            // With no cache file for field 4, LoadFromFile keeps the member already in the list
            // and reports NotLoaded.
            var uncached = new SplitField(4, "Other");
            uncached.Members.Add(new MemberField(9, "Kept"));
            uncached.LoadFromFile(7);
            Assert.Equal("9:Kept", Members(uncached));
            Assert.Equal(CubeFieldLoadStatus.NotLoaded, uncached.LoadStatus);
        }
    }

    [Fact]
    public void MeasureLinksAreCachedAndRelateFields()
    {
        using (var folder = new TempFolder())
        {
            var links = Records(11u, 12u);
            // Measure links, unlike members, are cached as the plain bytes, as this direct
            // File.ReadAllBytes comparison shows.
            var package = (StructureFragmentValuePackage)CubePackage.FromBytes(Bytes((byte)99, 7, 5u, Lzma(links)));
            Assert.Equal(links, File.ReadAllBytes(Path.Combine(folder.Path, "Cache", "value_7_5.bin")));

            var measure = new ValueField(5, "Volume");
            // Before LoadInto the measure counts as related to field 13. Afterwards field 12 from
            // the links is related and 13 is not.
            Assert.True(measure.IsFieldRelated(new SplitField(13, "Any")));
            package.LoadInto(measure);
            Assert.True(measure.IsFieldRelated(new SplitField(12, "Linked")));
            Assert.False(measure.IsFieldRelated(new SplitField(13, "Unlinked")));

            // The cached copy relates field 11 as well, and like SplitField it stays Invalid until
            // Validate matches the link bytes.
            var cached = new ValueField(5, "Volume");
            cached.LoadFromFile(7);
            Assert.True(cached.IsFieldRelated(new SplitField(11, "Linked")));
            Assert.False(cached.IsFieldRelated(new SplitField(13, "Unlinked")));
            Assert.Equal(CubeFieldLoadStatus.Invalid, cached.LoadStatus);
            cached.Validate(new HashCode(links));
            Assert.Equal(CubeFieldLoadStatus.Valid, cached.LoadStatus);

            // a measure with no links is related to every field
            var none = (StructureFragmentValuePackage)CubePackage.FromBytes(Bytes((byte)99, 7, 6u, Lzma(new byte[0])));
            // An LZMA block of zero bytes still parses into a package, and loading it leaves the
            // measure related to any field tried.
            var unlinked = new ValueField(6, "Count");
            none.LoadInto(unlinked);
            Assert.True(unlinked.IsFieldRelated(new SplitField(13, "Any")));
        }
    }

    [Fact]
    public void UpdateFilesAreWrittenInsideTheirFolders()
    {
        using (var folder = new TempFolder())
        {
            // ProgramFolder moves to a subfolder, so an entry climbing out with .. would land in
            // folder.Path, where the asserts look for it.
            var program = Path.Combine(folder.Path, "program");
            Directory.CreateDirectory(program);
            WelleLia.FileControl.FilePath.ProgramFolder = program;
            var updater = Path.Combine(program, "REClientUpdate.exe");
            File.WriteAllBytes(updater, new byte[] { 9 });
            // The updater is read-only beforehand; the package still replaces its contents with 1,
            // 2.
            File.SetAttributes(updater, FileAttributes.ReadOnly);

            // Each entry is a path, an int and its bytes. In this package the int matches the byte
            // count of each entry, whereas the cut-short entry below gives 5 for a single byte.
            var package = (FileUpdatePackage)CubePackage.FromBytes(Bytes((byte)95,
                "\\..\\escaped.dll", 1, new byte[] { 6 },
                "REClientUpdate.exe", 2, new byte[] { 1, 2 },
                "\\REClientUpdate\\..\\..\\escaped.txt", 1, new byte[] { 7 },
                "\\REClientUpdate.cfg", 1, new byte[] { 3 },
                "\\lib\\a.dll", 2, new byte[] { 4, 5 }));

            // Paths starting with the updater's name go straight into ProgramFolder, while
            // lib\a.dll goes under ToInstall. Both entries using .. are dropped without setting
            // Error.
            Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(updater));
            Assert.Equal(new byte[] { 3 }, File.ReadAllBytes(Path.Combine(program, "REClientUpdate.cfg")));
            Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(Path.Combine(program, "ToInstall", "lib", "a.dll")));
            Assert.False(File.Exists(Path.Combine(program, "escaped.dll")));
            Assert.False(File.Exists(Path.Combine(folder.Path, "escaped.txt")));
            Assert.False(package.Error);

            // an entry cut short is not taken as a finished update
            Assert.True(((FileUpdatePackage)CubePackage.FromBytes(Bytes((byte)95, "\\lib\\b.dll", 5, new byte[] { 1 }))).Error);
        }
    }

    [Fact]
    public void VersionCheckSendsTheProgramsHashes()
    {
        using (var folder = new TempFolder())
        {
            // With no vs.bin the check sends 32 zero bytes, and with no cs_7.bin it sends the
            // SHA-256 of one zero byte. Passing true as the second argument changes the int after
            // the type byte from 12 to 11.
            var cube = new ReCube { Id = 7 };
            Assert.Equal(Bytes((byte)90, 12, new byte[32], SHA256.Create().ComputeHash(new byte[1]), 7), new VersionVerifyPackage(cube).ToBytes());

            var version = Enumerable.Range(0, 32).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(Path.Combine(folder.Path, "vs.bin"), version);
            Directory.CreateDirectory(Path.Combine(folder.Path, "Resources"));
            File.WriteAllBytes(Path.Combine(folder.Path, "Resources", "cs_7.bin"), new byte[] { 1, 2, 3 });
            Assert.Equal(Bytes((byte)90, 11, version, SHA256.Create().ComputeHash(new byte[] { 1, 2, 3 }), 7), new VersionVerifyPackage(cube, true).ToBytes());

            // A 31-byte vs.bin is not sent as it is. The 32 bytes after the type byte and the int
            // (skip 1 + 4) are zeros again.
            File.WriteAllBytes(Path.Combine(folder.Path, "vs.bin"), new byte[31]);
            Assert.Equal(new byte[32], new VersionVerifyPackage(cube).ToBytes().Skip(5).Take(32));
        }
    }

    [Fact]
    public void FilesAreEncryptedOnDisk()
    {
        using (var folder = new TempFolder())
        {
            // The plain bytes are UTF-16 text plus the 3 byte that Wire.Bytes appends.
            var path = Path.Combine(folder.Path, "secret.bin");
            var plain = Bytes("plain text");
            FileExtensions.WriteAllBytes(path, plain);
            Assert.NotEqual(plain, File.ReadAllBytes(path));
            Assert.Equal(plain, FileExtensions.ReadAllBytes(path));
        }
    }
}

/*
 * Parses a structure fragment: the command byte, the cube id, the level id, then an LZMA payload
 * that SevenZipHelper decompresses. The decompressed bytes are also written to the user-data
 * cache, and ToBytes returns them in place of the wire format.
 */
using System.IO;

using SevenZip.Compression.LZMA;
using WelleLia.CubeBrowser.Structure;
using WelleLia.FileControl;

namespace WelleLia.CubeBrowser.Package
{
    public class StructureFragmentPackage : CubePackage
    {
        byte[] buffer;
        public int CubeId { get; set; }
        public uint LevelId { get; set; }
        public StructureFragmentPackage( byte[] input )
        {
            ByteReader bytes = new ByteReader( input );
            bytes.ReadByte(); // Command Identifier
            CubeId = bytes.ReadInt();
            LevelId = bytes.ReadUInt();
            buffer = bytes.ReadToEnd();
            buffer = SevenZipHelper.Decompress( buffer );

            try
            {
                // UserData is joined by plain concatenation, so it must end with a separator.
                // Example: cube 3 and level 7 give Cache\level_3_7.bin. Any failure while caching
                // is swallowed, so parsing still succeeds.
                string path = FilePath.UserData + @"Cache";
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }
                Security.FileExtensions.WriteAllBytes(FilePath.UserData + @"Cache\level_" + CubeId + "_" + LevelId + ".bin", buffer);
            }
            catch { }
        }

        public override byte[] ToBytes()
        {
            return buffer;
        }
    }
}

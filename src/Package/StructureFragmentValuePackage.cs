/*
 * Decodes a value-structure fragment. After the type byte come an int cube id, a uint value id and
 * a compressed body, which is decompressed through SevenZipHelper and then cached to a file named
 * from both ids. A failed cache write is ignored, but a failed decompression throws out of the
 * constructor. LoadInto later turns the body into links.
 */
using System.IO;
using SevenZip.Compression.LZMA;
using WelleLia.CubeBrowser.Structure;
using WelleLia.FileControl;

namespace WelleLia.CubeBrowser.Package
{
	public class StructureFragmentValuePackage : CubePackage
	{
        private byte[] buffer;
        public int CubeId { get; set; }
        public uint ValueId { get; set; }

        public StructureFragmentValuePackage(byte[] input)
        {
            var br = new ByteReader(input);
            
            br.ReadByte();

            CubeId = br.ReadInt();
            ValueId = br.ReadUInt();

            buffer = br.ReadToEnd();
            buffer = SevenZipHelper.Decompress(buffer);

            //Write value to file
            try
            {
                var directoryPath = FilePath.UserData + "Cache";
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }
                File.WriteAllBytes(FilePath.UserData + "Cache\\value_" + CubeId + "_" + ValueId + ".bin", buffer);
            }
            catch
            {
                //ignored
            }
        }

        /// <summary>
        /// Reads the body as consecutive four-byte little-endian ids and links each one to the
        /// field. For example, 8 bytes give two links, and a length that is not a multiple of 4
        /// throws at the end.
        /// </summary>
        public void LoadInto(ValueField mf)
        {
            var br = new BinaryReader(new MemoryStream(buffer));
            while (br.BaseStream.Length > br.BaseStream.Position)
            {
                var splitId = br.ReadUInt32();
                mf.AddLink(new MeasureLink(mf.Id, splitId));
            }
            br.Close();
        }
	}
}

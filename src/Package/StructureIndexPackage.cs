/*
 * Parses a structure index reply and keeps the whole raw input, command byte included, in Index.
 */
using System;

using SevenZip.Compression.LZMA;

using WelleLia.CubeBrowser.Structure;

namespace WelleLia.CubeBrowser.Package
{
    public class StructureIndexPackage : CubePackage
    {
        public int CellsToCopy
        {
            get;
            private set;
        }

        public Byte[] Index { get; set; }
        public DateTime ExpireDate { get; set; }

        public StructureIndexPackage( Byte[] input )
        {
            this.Index = input;
            ByteReader br = new ByteReader( input );
            br.ReadByte(); // Command Identifier
            var prod = br.ReadInt();
            // CellsToCopy is the third field, after the command byte and one int.
            this.CellsToCopy = br.ReadInt();
            // ExpireDate is read from ticks when present. If reading fails, it keeps its default,
            // DateTime.MinValue.
            try
            {
                ExpireDate = new DateTime(br.ReadLong());
            }
            catch (Exception) { }
        }
    }
}

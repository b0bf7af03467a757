/*
 * Parses display patterns from an LZMA-compressed payload that follows the command byte. Records
 * marked by byte 170 fill Patterns, and records marked by 171 fill CountryCodePatterns, both keyed
 * by name. Each record holds a name and a display name, background and text colours as three RGB
 * bytes each, a font name, then font size, style, height and whitespace bytes.
 */
using System.Collections.Generic;

using WelleLia.CubeBrowser.Helpers;
using SevenZip.Compression.LZMA;
using WelleLia.CubeBrowser.Structure;

namespace WelleLia.CubeBrowser.Package
{
    public class StructurePatternPackage : CubePackage
    {
        public Dictionary<string, PatternInfo> Patterns = new Dictionary<string, PatternInfo>();
        public Dictionary<string, PatternInfo> CountryCodePatterns = new Dictionary<string, PatternInfo>();

        public StructurePatternPackage(byte[] input)
        {
            var br = new ByteReader(input);
            br.ReadByte(); // Command
            br = new ByteReader(SevenZipHelper.Decompress(br.ReadToEnd()));
            // Reading stops at the first byte that is not 170, so all 170 records must come before
            // the 171 records. The second loop likewise ends at the first byte that is not 171.
            while (br.PeekByte() == 170)
            {
                br.ReadByte();//borde vara 170
                var pi = new PatternInfo();
                pi.Name = br.ReadString();
                pi.ShowName = br.ReadString();
                pi.RedBack = br.ReadByte();
                pi.GreenBack = br.ReadByte();
                pi.BlueBack = br.ReadByte();
                pi.RedText = br.ReadByte();
                pi.GreenText = br.ReadByte();
                pi.BlueText = br.ReadByte();
                pi.FontName = br.ReadString();
                pi.FontSize = br.ReadByte();
                pi.FontStyle = br.ReadByte();
                pi.Height = br.ReadByte();
                pi.WhiteSpace = br.ReadByte();
                // Add throws on a repeated name, which aborts the whole parse.
                Patterns.Add(pi.Name, pi);
            }
            while (br.PeekByte() == 171)
            {
                br.ReadByte();//borde vara 171
                var pi = new PatternInfo();
                pi.Name = br.ReadString();
                pi.ShowName = br.ReadString();
                pi.RedBack = br.ReadByte();
                pi.GreenBack = br.ReadByte();
                pi.BlueBack = br.ReadByte();
                pi.RedText = br.ReadByte();
                pi.GreenText = br.ReadByte();
                pi.BlueText = br.ReadByte();
                pi.FontName = br.ReadString();
                pi.FontSize = br.ReadByte();
                pi.FontStyle = br.ReadByte();
                pi.Height = br.ReadByte();
                pi.WhiteSpace = br.ReadByte();
                CountryCodePatterns.Add(pi.Name, pi);
            }
        }
    }
}

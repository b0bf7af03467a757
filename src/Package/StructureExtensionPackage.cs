/*
 * Keeps everything after the leading package type byte as raw extension bytes, without parsing
 * them further.
 */
using System;
using WelleLia.CubeBrowser.Structure;

namespace WelleLia.CubeBrowser.Package
{
    public class StructureExtensionPackage : CubePackage
    {
        public Byte[] Extensions { get; private set; }

        public StructureExtensionPackage(Byte[] input)
        {
            var reader = new ByteReader(input);
            reader.ReadByte(); // Skip package type
            Extensions = reader.ReadToEnd();
        }
    }
}

/*
 * Builds a package from raw input by reading one byte and storing nothing.
 */
namespace WelleLia.CubeBrowser.Package
{
    public class ThrowOutPackage : CubePackage
    {
        public ThrowOutPackage(byte[] input)
        {
            var bytes = new ByteReader(input);
            bytes.ReadByte();
        }
    }
}

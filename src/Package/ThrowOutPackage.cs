namespace WelleLia.CubeBrowser.Package
{
    class ThrowOutPackage : CubePackage
    {
        public ThrowOutPackage(byte[] input)
        {
            var bytes = new ByteReader(input);
            bytes.ReadByte();
        }
    }
}

/*
 * Parses the registration reply: the command byte, then one status byte stored in Accepted, so its
 * value is always in the range 0 to 255.
 */
using System;
using WelleLia.CubeBrowser.Package;
using WelleLia.CubeBrowser.Structure;

namespace WelleLia.CubeBrowser.Package
{
    public class RegisterKeyResponsePackage : CubePackage
    {
        private Int32 accepted;

        public Int32 Accepted
        {
            get { return accepted; }
            set { accepted = value; }
        }

        public RegisterKeyResponsePackage(Byte[] input)
        {
            var bytes = new ByteReader(input);
            bytes.ReadByte();
            accepted = bytes.ReadByte();
        }
    }
}

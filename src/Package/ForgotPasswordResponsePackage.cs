/*
 * Parses the reply to a forgot-password request: after the command byte come one status byte and
 * then the username string.
 */
using System;
using WelleLia.CubeBrowser.Package;
using WelleLia.CubeBrowser.Structure;

namespace WelleLia.CubeBrowser.Package
{
    public class ForgotPasswordResponsePackage : CubePackage
    {
        private Boolean accepted;

        public Boolean Accepted
        {
            get { return accepted; }
            set { accepted = value; }
        }
        private String username;

        public String Username
        {
            get { return username; }
            set { username = value; }
        }

        public ForgotPasswordResponsePackage(Byte[] input)
        {
            var bytes = new ByteReader(input);
            // Skips the command byte.
            bytes.ReadByte();
            var i = bytes.ReadByte();

            // Only 1 means accepted; any other byte value leaves Accepted false.
            if (i == 1)
            {
                accepted = true;
            }
            else
            {
                accepted = false;
            }

            username = bytes.ReadString();
        }
    }
}

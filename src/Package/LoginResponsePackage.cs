/*
 * Parses a login reply: the command byte, then the authentication result as an int.
 */
using System;

namespace WelleLia.CubeBrowser.Package
{
    public class LoginResponsePackage : CubePackage
    {
        public AuthenticationResult Result;

        public float Version;
        public string Name;

        public LoginResponsePackage(Byte[] input)
        {
            var br = new ByteReader(input);
            br.ReadByte();
            Result = ( AuthenticationResult )br.ReadInt();
            // Version and Name follow only for an accepted login; otherwise they keep 0 and null.
            if (Result == AuthenticationResult.Accepted)
            {
                Version = br.ReadFloat();
                Name = br.ReadString();
            }
        }

        public LoginResponsePackage()
        {
        }
    }
}

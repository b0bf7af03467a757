/*
 * Parses the reply as the command byte and then an int cast to PasswordChangeResponseAnswer. The
 * cast keeps values that the enum does not name.
 */
using System;

namespace WelleLia.CubeBrowser.Package
{
    public class PasswordChangeResponsePackage : CubePackage
    {
        public PasswordChangeResponseAnswer Answer;

        public PasswordChangeResponsePackage(Byte[] input)
        {
            var bytes = new ByteReader(input);
            bytes.ReadByte();
            Answer = (PasswordChangeResponseAnswer)bytes.ReadInt();
        }
    }
}

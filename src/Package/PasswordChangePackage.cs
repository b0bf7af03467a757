/*
 * Builds the change-password request once in the constructor: the CHANGE_PASSWORD command byte,
 * then the old and new passwords passed through writeMd5. ToBytes returns that same array on every
 * call.
 */
using System;
using System.Text;

using WelleLia.CubeBrowser.Security;

namespace WelleLia.CubeBrowser.Package
{
    public class PasswordChangePackage : CubePackage
    {
        private Byte[] data;

        public PasswordChangePackage(String oldPassword, String newPassword)
        {
            var bw = new ByteWriter();
            bw.writeByte((Byte)CubeCommand.CHANGE_PASSWORD);
            bw.writeMd5(oldPassword);
            bw.writeMd5(newPassword);
            data = bw.GetBytes();
        }

        override public Byte[] ToBytes()
        {
            return data;
        }
    }
}

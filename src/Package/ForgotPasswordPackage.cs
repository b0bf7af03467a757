/*
 * Serializes a forgot-password request as the FORGOT_PASSWORD command byte followed by the email
 * address string, both written by ByteWriter.
 */
using System;
using System.Text;

using WelleLia.CubeBrowser.Package;
using WelleLia.CubeBrowser.Structure;

namespace WelleLia.CubeBrowser.Package
{
    public class ForgotPasswordPackage : CubePackage
    {
        private String emailAddress;

        public ForgotPasswordPackage(String emailAddress)
        {
            this.emailAddress = emailAddress;
        }

        override public Byte[] ToBytes()
        {
            var bw = new ByteWriter();
            bw.writeByte((Byte)CubeCommand.FORGOT_PASSWORD);
            bw.writeString(emailAddress);
            return bw.GetBytes();
        }
    }
}

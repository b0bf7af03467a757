/*
 * Serializes a license-key registration: the REGISTER_KEY command byte, then the key, the username
 * and the password digest, each as a string.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace WelleLia.CubeBrowser.Package
{
    public class RegisterKeyPackage : CubePackage
    {
        private String licenseKey;
        private String username;
        private String password;
        /// <summary>
        /// Only the digest is kept. The password's UTF-16 bytes are hashed with MD5 and formatted
        /// by BitConverter.ToString as 16 uppercase hex pairs joined by hyphens, for example
        /// 0A-1B-... .
        /// </summary>
        public RegisterKeyPackage(String licenseKey, String username, String password)
        {
            this.licenseKey = licenseKey;
            var md5CryptoService = new MD5CryptoServiceProvider();
            byte[] passwordByteArr = Encoding.Unicode.GetBytes(password);
            byte[] passwordHashValue = md5CryptoService.ComputeHash(passwordByteArr);
            this.password = BitConverter.ToString(passwordHashValue);
           this.username = username;
        }

        override public Byte[] ToBytes()
        {
            var bw = new ByteWriter();
            bw.writeByte((Byte)CubeCommand.REGISTER_KEY);
            bw.writeString(licenseKey);
            bw.writeString(username);
            bw.writeString(password);
            return bw.GetBytes();
        }
    }
}

/*
 * Builds a three-byte license request made of the package type, a zero security level and the
 * client type cast to one byte.
 */
using System;
using System.Text;
using WelleLia.CubeBrowser.Structure;

namespace WelleLia.CubeBrowser.Package
{
    public class RequestLicensePackage : CubePackage
    {
        public ClientType ClientType { get; set; }

        /// <summary>
        /// This constructor leaves ClientType at its default value until a caller sets it.
        /// </summary>
        public RequestLicensePackage()
        {
        }

        public RequestLicensePackage(ClientType clientType)
        {
            ClientType = clientType;
        }

        public override byte[] ToBytes()
        {
            var bw = new ByteWriter();

            bw.writeByte((Byte)EPackageType.LicenseRequest);
            bw.writeByte(0); // Security level
            bw.writeByte((Byte)ClientType);

            return bw.GetBytes();
        }
    }
}

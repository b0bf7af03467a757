/*
 * Builds the one-byte outgoing message with type code 131; it carries no other data.
 */
namespace WelleLia.CubeBrowser.Package {
    public class AcceptLicensePackage : CubePackage {
        public AcceptLicensePackage() {
        }

        public override byte[] ToBytes() {
            ByteWriter bw = new ByteWriter();
            bw.writeByte(131);
            return bw.GetBytes();
        }
    }
}

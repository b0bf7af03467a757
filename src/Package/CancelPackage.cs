/*
 * Builds an outgoing message of type 105 followed by the eight-byte id of the request to cancel.
 */
namespace WelleLia.CubeBrowser.Package {
    public class CancelPackage : CubePackage {
        private long requestId;

        public CancelPackage(long requestId) {
            this.requestId = requestId;
        }

        public override byte[] ToBytes() {
            var bw = new ByteWriter();
            bw.writeByte(105);
            bw.writeLong(requestId);
            return bw.GetBytes();
        }
    }
}

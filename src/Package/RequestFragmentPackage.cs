/*
 * Serializes a data request: the REQUEST_DATA command byte, the unsigned id, then the fixed int 2,
 * built fresh on each call.
 */
using System;
using System.Text;

namespace WelleLia.CubeBrowser.Package
{
    public class RequestFragmentPackage : CubePackage
    {
        private UInt32 id;

        public RequestFragmentPackage(UInt32 id)
        {
            this.id = id;
        }

        override public Byte[] ToBytes()
        {
            var bw = new ByteWriter();
            bw.writeByte((Byte)CubeCommand.REQUEST_DATA);
            bw.writeUInt(id);
            bw.writeInt(2);
            return bw.GetBytes();
        }
    }
}

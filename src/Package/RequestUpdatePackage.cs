/*
 * Serializes an update request as the REQUEST_UPDATE command byte followed by the int 0, with no
 * other fields.
 */
using WelleLia.CubeBrowser.Structure;
using System;
using System.Text;

namespace WelleLia.CubeBrowser.Package
{
    public class RequestUpdatePackage : CubePackage
    {        
        public RequestUpdatePackage()
        {           
        }

        override public Byte[] ToBytes()
        {
            var bw = new ByteWriter();
            bw.writeByte((Byte)CubeCommand.REQUEST_UPDATE);
            bw.writeInt(0);
            return bw.GetBytes();
        }
    }
}

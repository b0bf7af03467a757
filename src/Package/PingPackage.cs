/*
 * Serializes a ping request as the PING command byte alone, building a new array on each ToBytes
 * call.
 */
using WelleLia.CubeBrowser.Structure;
using System;
using System.Text;

namespace WelleLia.CubeBrowser.Package
{
    public class PingPackage : CubePackage
    {
        
        public PingPackage()
        {
            
        }
        public override byte[] ToBytes()
        {
            var bw = new ByteWriter();
            bw.writeByte((Byte)CubeCommand.PING);
            return bw.GetBytes();
        }
    }
}

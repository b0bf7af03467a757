/*
 * Serializes the reply to a ping as the PING_RESPONSE command byte alone, building a new array on
 * each ToBytes call.
 */
using WelleLia.CubeBrowser.Structure;
using System;
using System.Text;

namespace WelleLia.CubeBrowser.Package
{
    public class PingResponsePackage : CubePackage
    {
        
        public PingResponsePackage()
        {
            
        }
        public override byte[] ToBytes()
        {
            var bw = new ByteWriter();
            bw.writeByte((Byte)CubeCommand.PING_RESPONSE);
            return bw.GetBytes();
        }
    }
}

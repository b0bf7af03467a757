/*
 * Serializes a cube request: the REQUEST_CUBE command byte, the fixed ints 0 and 2, then the id of
 * the given cube, which is read when ToBytes runs.
 */
using System;
using System.Text;
using WelleLia.CubeBrowser.Package;
using WelleLia.CubeBrowser.Structure;
namespace WelleLia.CubeBrowser.Package
{
    public class RequestCubePackage : CubePackage
    {
        private ReCube cube;

        public RequestCubePackage(ReCube cube)
        {
            this.cube = cube;
        }

        override public Byte[] ToBytes()
        {
            var bw = new ByteWriter();
            bw.writeByte((Byte)CubeCommand.REQUEST_CUBE);
            bw.writeInt(0);
            bw.writeInt(2);
            bw.writeInt(cube.Id);
            return bw.GetBytes();
        }
    }
}

/*
 * Serializes a request for a member's extra information: the MORE_INFO command byte, the int 1,
 * then the member's id. Member must be non-null when ToBytes runs.
 */
using WelleLia.CubeBrowser.Structure;
using System;
using System.Text;

namespace WelleLia.CubeBrowser.Package
{
    public class RequestMoreInfoPackage : CubePackage
    {
        public MemberField Member { get; set; }

        public RequestMoreInfoPackage(MemberField member) { Member = member; }

        public override byte[] ToBytes()
        {
            var bw = new ByteWriter();
            bw.writeByte((Byte)CubeCommand.MORE_INFO);
            bw.writeInt(1);
            bw.writeUInt(Member.Id);

            return bw.GetBytes();
        }
    }
}

/*
 * Carries the id of a failed request. It is written as a type byte, a zero security-level byte and
 * a 64-bit id, and it is read back by skipping those two leading bytes.
 */
using System;
using System.Text;

namespace WelleLia.CubeBrowser.Package
{
    public class RequestErrorPackage : CubePackage
    {
        public Int64 RequestId { get; private set; }

        /// <summary>
        /// Being private, this constructor limits outside construction to the id and buffer forms.
        /// </summary>
        private RequestErrorPackage() : base()
        {

        }

        public RequestErrorPackage(Int64 requestId)
            : this()
        {
            this.RequestId = requestId;
        }

        public RequestErrorPackage(Byte[] buffer)
            : this()
        {
            fromBytes(buffer);
        }

        public override byte[] ToBytes()
        {
            var bw = new ByteWriter();

            bw.writeByte((Byte)EPackageType.RequestError);
            bw.writeByte(0); // package security level

            bw.writeLong(this.RequestId);

            return bw.GetBytes();
        }

        public void fromBytes(Byte[] buffer)
        {
            var br = new ByteReader(buffer);

            br.ReadByte(); // Skip type
            br.ReadByte(); // Skip level

            // Reads the id after the two skipped header bytes, in the same order that ToBytes
            // writes them.
            this.RequestId = br.ReadLong();
        }
    }
}

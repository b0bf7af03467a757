/*
 * Carries a text message in either direction. One constructor takes the text and the other parses
 * it after the command byte. ToBytes writes the MESSAGE command byte and the text, so both
 * directions use the same format.
 */
using WelleLia.CubeBrowser.Structure;
using System;
using System.Text;

namespace WelleLia.CubeBrowser.Package
{
    public class MessagePackage : CubePackage
    {
        private String message;

        public String Message
        {
            get { return message; }
        }

        public MessagePackage(String message)
        {
            this.message = message;
        }

        public MessagePackage(Byte[] input)
        {
            var bytes = new ByteReader(input);
            bytes.ReadByte();
            message = bytes.ReadString();
        }

        public override byte[] ToBytes()
        {
            var bw = new ByteWriter();
            bw.writeByte((Byte)CubeCommand.MESSAGE);
            bw.writeString(Message);
            return bw.GetBytes();
        }
    }
}

/*
 * Parses a member's extra information: the command byte, the member id, a count, then that many
 * entries, each a label, a type flag and a value.
 */
using System;
using System.Collections.Generic;

namespace WelleLia.CubeBrowser.Package
{
    public class MoreInfoPackage : CubePackage
    {
        public UInt32 MemberID { get; set; }

        public List<string> Labels = new List<string>();
        public List<object> Values = new List<object>();

        public MoreInfoPackage(byte[] input)
        {
            var br = new ByteReader(input);
            br.ReadByte();
            this.MemberID = br.ReadUInt();

            int length = br.ReadInt();
            for (int i = 0; i < length; i++)
            {
                string moreInfo = br.ReadString();
                int v = br.ReadInt();
                object o = null;
                // Flag 1 means a float value and any other flag means a string. Labels and Values
                // stay paired by index.
                if (v == 1) { o = br.ReadFloat(); }
                else { o = br.ReadString(); }
                Labels.Add(moreInfo);
                Values.Add(o);
            }
        }
    }
}

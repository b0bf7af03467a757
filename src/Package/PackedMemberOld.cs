/*
 * Member node that adds a span count to the id and name inherited from PackedObjectOld. Span
 * starts at 0, and Name stays null with the id-only constructor.
 */
using System;

using WelleLia.CubeBrowser.Structure;

namespace WelleLia.CubeBrowser.Package
{
    public class PackedMemberOld : PackedObjectOld
    {
        private int span;

        public int Span
        {
            get { return span; }
            set { span = value; }
        }

        public PackedMemberOld( UInt32 id )
        {
            this.Id = id;
        }

        public PackedMemberOld( String name, UInt32 id )
        {
            this.Name = name;
            this.Id = id;
        }
    }
}

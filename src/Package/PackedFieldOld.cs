/*
 * Field node with an id and an optional name that nests sub-fields and members into a tree. The
 * id-only constructor leaves Name null.
 */
using System;
using System.Collections.Generic;

namespace WelleLia.CubeBrowser.Package
{
    public class PackedFieldOld : PackedObjectOld
    {
        public List<PackedFieldOld> SubFields = new List<PackedFieldOld>();
        public List<PackedMemberOld> Members = new List<PackedMemberOld>();

        public PackedFieldOld( UInt32 id )
        {
            this.Id = id;
        }

        public PackedFieldOld( String name, UInt32 id )
        {
            this.Name = name;
            this.Id = id;
        }
    }
}

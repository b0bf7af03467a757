/*
 * Base for the Packed*Old classes, holding a numeric id and a name as plain get/set properties.
 */
using System;

using WelleLia.CubeBrowser.Structure;

namespace WelleLia.CubeBrowser.Package
{
    public class PackedObjectOld
    {
        private UInt32 id;

        public UInt32 Id
        {
            get { return id; }
            set { id = value; }
        }
        
        private string name;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
    }
}

/*
 * Internal holder for a single name, visible only inside this assembly.
 */
using System;

namespace WelleLia.CubeBrowser.Package
{
    class PackedInfoOld
    {
        public String Name { get; set; }
    }
}

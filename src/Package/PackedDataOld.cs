/*
 * Plain holder pairing a float value with a list of members.
 */
using System.Collections.Generic;

namespace WelleLia.CubeBrowser.Package
{
    public class PackedDataOld
    {
        public float Value;
        public List<PackedMemberOld> Members = new List<PackedMemberOld>();
    }
}

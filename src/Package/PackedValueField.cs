/*
 * A packed field identified by an unsigned id that also carries a settable TopCount.
 */
using System;
using WelleLia.CubeBrowser.Data;

namespace WelleLia.CubeBrowser.Package
{
    public class PackedValueField : PackedField
    {
        public Int32 TopCount { get; set; }

        public PackedValueField(UInt32 uId)
            : base(uId)
        {

        }
    }
}

/*
 * Defines the collapse modes and the callback signature that passes grouped index ranges, a
 * from/to span, a mode and an optional percentile.
 */
using System.Collections.Generic;
using System.Linq;

namespace WelleLia.CubeBrowser.Data
{
    public enum CollapseMode
    {
        None,
        Count,
        Average,
        Min,
        Percentile,
        Max
    }
    public delegate void CollapseLinesHandler(List<List<int>> ranges, int from, int to, CollapseMode collapseMode,float percentile = 0);
}

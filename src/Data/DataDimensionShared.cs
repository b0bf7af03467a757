/*
 * Declares callback signatures for changes to lines by index, line moves from one index to
 * another, and axis item span changes.
 */
using System;

namespace WelleLia.CubeBrowser.Data
{
    public delegate void LineOperationHandler(int index);
    public delegate void MoveLineOperationHandler(int indexFrom, int indexTo);
    public delegate void DataAxisItemSpanChangeHandler<HeaderItem>(DataAxisItem<HeaderItem> item, int oldSpan, int newSpan)
    where HeaderItem : IComparable<HeaderItem>;
}

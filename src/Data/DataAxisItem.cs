/*
 * Describes one header cell: its header value, how many line positions it covers along its axis
 * (SpanAlong) and how many levels it covers across (SpanAcross, default 1).
 */
using System;

namespace WelleLia.CubeBrowser.Data
{
    public class DataAxisItem : DataAxisItem<uint>
    {
    }
    public class DataAxisItem<HeaderItem> where HeaderItem : IComparable<HeaderItem>
    {
        public event DataAxisItemSpanChangeHandler<HeaderItem> SpanAlongChanged;

        public HeaderItem Item { get; set; }

        int spanAlong = 1;
        /// <summary>
        /// Raises SpanAlongChanged with the old and new span only when the value actually changes;
        /// the owning axis resizes its position map in response.
        /// </summary>
        public int SpanAlong {
            get
            {
                return spanAlong;
            }
            set
            {
                if (spanAlong != value)
                {
                    int oldSpan = spanAlong;
                    spanAlong = value;
                    if (SpanAlongChanged != null)
                        SpanAlongChanged(this, oldSpan, spanAlong);
                }
            }
        }
        public int SpanAcross { get; set; }

        public DataAxisItem() { SpanAcross = 1; }
        public DataAxisItem(HeaderItem item) : this() { Item = item; }

        /// <summary>
        /// Sets the span through the field so no event fires; the copy starts with no subscribers.
        /// </summary>
        public DataAxisItem<HeaderItem> Clone()
        {
            return new DataAxisItem<HeaderItem>(this.Item)
            {
                SpanAcross = this.SpanAcross,
                spanAlong = this.spanAlong
            };
        }
    }
}

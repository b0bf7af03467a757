/*
 * Keeps one level of a header axis: a list of header cells, each covering SpanAlong consecutive
 * line positions, and a map from each position to the cell covering it, or to -1 for an empty
 * slot. Callers edit either by cell index (Add, Insert, RemoveAt) or by position (InsertEmpty,
 * InsertByIndex, RemoveByIndex, Swap), and each edit updates both lists together. Cells report
 * span changes through an event. Methods that set spans themselves raise suspendIndexRemapping
 * first, so the handler does not shift the map a second time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Runtime.CompilerServices;

namespace WelleLia.CubeBrowser.Data
{
    public class DataAxis : DataAxis<uint, uint>
    {
    }
    public class DataAxis<AxisItem, HeaderItem> : IEnumerable<DataAxisItem<HeaderItem>> where HeaderItem : IEquatable<HeaderItem>, IComparable<HeaderItem>
    {
        public AxisItem Item { get; set; }

        List<DataAxisItem<HeaderItem>> items = new List<DataAxisItem<HeaderItem>>();
        /// <summary>
        /// Entry p holds the index in items of the cell covering position p, or -1 where this level
        /// has no cell. Positions of one cell sit together and cell numbers rise along the list,
        /// which the shifting loops below rely on.
        /// </summary>
        List<int> indexRemap = new List<int>();

        /// <summary>
        /// Count is the number of cells. Length is the number of positions, which differs once
        /// cells span several positions or empty slots exist.
        /// </summary>
        public int Count
        {
            get
            {
                return items.Count;
            }
        }

        public int Length
        {
            get
            {
                return indexRemap.Count;
            }
        }

        /// <summary>
        /// While true, item_SpanAlongChanged ignores span changes because the calling method
        /// rewrites indexRemap itself.
        /// </summary>
        bool suspendIndexRemapping = false;

        public DataAxis()
        {
        }

        [IndexerName("IndexerItem")]
        public DataAxisItem<HeaderItem> this[int index]
        {
            get
            {
                return items[index];
            }
        }

        /// <summary>
        /// Resizes the map when a cell's span is changed from outside, adding or removing entries
        /// at the cell's first position. For example, cell 1 in map [0,1,1] growing from 2 to 3
        /// gives [0,1,1,1].
        /// </summary>
        void item_SpanAlongChanged(DataAxisItem<HeaderItem> item, int oldSpan, int newSpan)
        {
            if (suspendIndexRemapping)
                return;
            int itemIndex = items.IndexOf(item);
            int rangeStart = indexRemap.IndexOf(itemIndex);
            if (newSpan > oldSpan)
            {
                for (int i = 0; i < (newSpan - oldSpan); i++)
                    indexRemap.Insert(rangeStart, itemIndex);
            }
            else
            {
                for (int i = 0; i < (oldSpan - newSpan); i++)
                    indexRemap.RemoveAt(rangeStart);
            }
        }
        public void Add(DataAxisItem<HeaderItem> item)
        {
            items.Add(item);
            item.SpanAlongChanged += item_SpanAlongChanged;
            for (int i = 0; i < item.SpanAlong; i++)
                indexRemap.Add(items.Count - 1);

        }

        /// <summary>
        /// Adds a position with no cell at this level; the dimension uses it where a cell from an
        /// earlier level spans across this one.
        /// </summary>
        public void InsertEmpty(int index)
        {
            indexRemap.Insert(index, -1);
        }


        /// <summary>
        /// Inserts by cell index: the new positions go before the first position of the cell now at
        /// index, or at the end when appending. Existing entries at or above index move up by one.
        /// </summary>
        public void Insert(int index, DataAxisItem<HeaderItem> item)
        {
            int rangeStart = index == items.Count ? indexRemap.Count : indexRemap.IndexOf(index);
            items.Insert(index, item);
            item.SpanAlongChanged += item_SpanAlongChanged;
            for (int i = 0; i < indexRemap.Count; i++)
                if (indexRemap[i] >= index)
                    indexRemap[i]++;
            for (int i = 0; i < item.SpanAlong; i++)
                indexRemap.Insert(rangeStart, index);
        }

        /// <summary>
        /// Removes the cell and every position it covered, then closes the gap in the numbering of
        /// later cells.
        /// </summary>
        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
            do
            {
            } while (indexRemap.Remove(index));
            for (int i = 0; i < indexRemap.Count; i++)
                if (indexRemap[i] > index)
                    indexRemap[i]--;
        }

        /// <summary>
        /// Inserts a cell at a position and splits any cell that straddles it. Example: with map
        /// [0,0,0] for cell A, InsertByIndex(1, B) shrinks A to span 1 and adds its remainder A'
        /// with span 2. The result is cells [A,B,A'] and map [0,1,2,2].
        /// </summary>
        public void InsertByIndex(int index, DataAxisItem<HeaderItem> item)
        {
            int itemIndex = index == indexRemap.Count ? items.Count : indexRemap[index];
            // At an empty slot the new cell goes right after the nearest earlier cell, found by
            // stepping back over -1 entries.
            if (itemIndex == -1)
            {
                itemIndex = 0;
                int rangeStart1 = index;
                while (itemIndex == 0)
                {
                    rangeStart1--;
                    itemIndex = indexRemap[rangeStart1] + 1;
                }
            }

            // rangeStart ends at the first position of the found cell, so rangeStart != index
            // means index lies inside that cell.
            int rangeStart = index;
            for (int i = index; i < indexRemap.Count && i >= 0; i--)
            {
                if (indexRemap[i] != itemIndex)
                    break;
                rangeStart = i;
            }

            // Splitting sets spans directly, so the handler is suspended and later positions are
            // renumbered by hand; the new cell then goes after the first part.
            if (rangeStart != index)
            {
                suspendIndexRemapping = true;
                DataAxisItem<HeaderItem> temp = items[itemIndex];
                int originalSpan = temp.SpanAlong;
                temp.SpanAlong = index - rangeStart;
                var splitItem = new DataAxisItem<HeaderItem>(temp.Item) { SpanAlong = originalSpan - temp.SpanAlong, SpanAcross = temp.SpanAcross };
                splitItem.SpanAlongChanged += item_SpanAlongChanged;
                items.Insert(itemIndex + 1, splitItem);

                for (int i = index; i < indexRemap.Count; i++)
                {
                    if (indexRemap[i] >= 0)
                        indexRemap[i]++;
                }
                itemIndex++;
                suspendIndexRemapping = false;
            }
            items.Insert(itemIndex, item);
            item.SpanAlongChanged += item_SpanAlongChanged;
            for (int i = index; i < indexRemap.Count; i++)
            {
                if (indexRemap[i] >= 0)
                    indexRemap[i]++;
            }
            for (int i = 0; i < item.SpanAlong; i++)
                indexRemap.Insert(index, itemIndex);
        }

        /// <summary>
        /// Drops one position and shrinks the covering cell by one. The cell is removed only when
        /// its span reaches zero, and later cell numbers then drop by one.
        /// </summary>
        public void RemoveByIndex(int index)
        {
            suspendIndexRemapping = true;
            int itemIndex = indexRemap[index];
            indexRemap.RemoveAt(index);
            if (itemIndex != -1)
            {
                DataAxisItem<HeaderItem> item = items[itemIndex];
                int span = item.SpanAlong;
                item.SpanAlong = span - 1;
                if (item.SpanAlong == 0)
                {
                    items.RemoveAt(itemIndex);
                    for (int i = index; i < indexRemap.Count; i++)
                        if (indexRemap[i] > itemIndex)
                            indexRemap[i]--;
                }
            }
            suspendIndexRemapping = false;
        }

        /// <summary>
        /// Exchanges the cell objects behind two positions and leaves the map as it is; two
        /// positions of the same cell need no work.
        /// </summary>
        public void Swap(int indexFrom, int indexTo)
        {
            int itemIndexFrom = indexRemap[indexFrom];
            int itemIndexTo = indexRemap[indexTo];

            if (itemIndexFrom == itemIndexTo)
                return;

            suspendIndexRemapping = true;

            DataAxisItem<HeaderItem> storeFrom = items[itemIndexFrom];
            DataAxisItem<HeaderItem> storeTo = items[itemIndexTo];

            items[itemIndexFrom] = storeTo;
            items[itemIndexTo] = storeFrom;
            
            suspendIndexRemapping = false;
        }


        public DataAxisItem<HeaderItem> GetByIndex(int index)
        {
            int itemIndex = indexRemap[index];
            if (itemIndex == -1)
                return null;
            return items[itemIndex];
        }

        /// <summary>
        /// Tells whether the position starts a new header value compared with the position before
        /// it. Position 0 always does, and an empty slot beside a filled one does. A null value on
        /// either side counts as a continuation; otherwise values are compared with Equals, so
        /// adjacent cells with equal values count as one.
        /// </summary>
        public bool IsItemBaseIndex(int index)
        {
            if (index == 0) return true;
            if (index < 0 || index >= indexRemap.Count) throw new IndexOutOfRangeException();
            if (indexRemap[index] == -1 || indexRemap[index - 1] == -1)
                return indexRemap[index] != indexRemap[index - 1];
            if (items[indexRemap[index]].Item == null || items[indexRemap[index - 1]].Item == null)
                return false;
            return !items[indexRemap[index]].Item.Equals(items[indexRemap[index - 1]].Item);
        }



        public IEnumerator<DataAxisItem<HeaderItem>> GetEnumerator()
        {
            foreach (var item in items)
                yield return item;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Replaces each cell spanning n positions with n span-1 cells of the same value and
        /// SpanAcross. It then renumbers filled positions in order, leaving -1 slots alone.
        /// </summary>
        public void UnmergeHeaders()
        {
            for (int i = 0; i < items.Count; i++)
            {
                DataAxisItem<HeaderItem> item = items[i];
                if (item.SpanAlong > 1)
                {
                    items.RemoveAt(i);
                    for (int j = 0; j < item.SpanAlong; j++)
                    {
                        var unmergedItem = new DataAxisItem<HeaderItem>(item.Item) { SpanAcross = item.SpanAcross };
                        unmergedItem.SpanAlongChanged += item_SpanAlongChanged;
                        items.Insert(i, unmergedItem);
                    }
                }
            }
            for (int i = 0, itemIndex = 0; i < indexRemap.Count; i++)
                if (indexRemap[i] != -1)
                    this.indexRemap[i] = itemIndex++;
        }

        /// <summary>
        /// Joins neighbouring cells in positions from..to-1 when their values are equal or either
        /// is null, adding the later span to the earlier cell. Example: values x,x,y with map
        /// [0,1,2] end as two cells with map [0,0,1].
        /// </summary>
        public void MergeHeaders(int from, int to)
        {
            suspendIndexRemapping = true;
            int last = -1;
            int delta = 0;
            for (int i = from; i < to; i++)
            {
                // delta counts the cells removed so far; adding it aligns entries not yet visited
                // with the shrunk items list.
                indexRemap[i] += delta;
                int index = indexRemap[i];
                if (index != last && last != -1)
                {
                    if (items[index].Item == null || items[last].Item == null)
                    {
                        for (int j = 0; j < items[index].SpanAlong; j++)
                            indexRemap[i + j] = last;
                        items[last].SpanAlong += items[index].SpanAlong;
                        i += items[index].SpanAlong - 1;
                        items.RemoveAt(index);
                        delta--;
                    }
                    else if (items[index].Item.Equals(items[last].Item))
                    {
                        for (int j = 0; j < items[index].SpanAlong; j++)
                            indexRemap[i + j] = last;
                        items[last].SpanAlong += items[index].SpanAlong;
                        i += items[index].SpanAlong - 1;
                        items.RemoveAt(index);
                        delta--;
                    }
                }
                last = indexRemap[i];
            }
            // Positions after the range still carry old cell numbers, so they shift by the same
            // delta.
            if (delta != 0)
                for (int i = to; i < indexRemap.Count; i++)
                    indexRemap[i] += delta;
            suspendIndexRemapping = false;
        }

        /// <summary>
        /// Adds each copied cell through Add so that the clone's own handler is subscribed. It then
        /// replaces the map Add built, because a map built from spans has no -1 slots.
        /// </summary>
        public DataAxis<AxisItem, HeaderItem> Clone()
        {
            DataAxis<AxisItem, HeaderItem> ret = new DataAxis<AxisItem, HeaderItem>();
            ret.Item = this.Item;
            for (int i = 0; i < Count; i++)
            {
                ret.Add(this.items[i].Clone());
            }
            ret.indexRemap = new List<int>(this.indexRemap);
            return ret;
        }
    }
}

/*
 * Stacks several DataAxis levels into one header dimension, where every level keeps one position
 * per line. A level has empty slots where a cell from an earlier level spans across it. Line
 * operations (insert, remove, move, swap) run on each level in turn; the public versions then
 * raise the matching event, while the lower-case private ones stay silent. Collapse replaces a run
 * of lines with summary lines, and ForceTo reorders lines to match another dimension. SortHeaders
 * orders lines by header value, and MergeHeaders and UnmergeHeaders join or split equal
 * neighbouring cells level by level.
 */
using System;
using System.Collections.Generic;

namespace WelleLia.CubeBrowser.Data
{
    public class DataDimension : DataDimension<uint, uint>
    {
    }
    public class DataDimension<AxisItem, HeaderItem>
        where HeaderItem : IEquatable<HeaderItem>, IComparable<HeaderItem>
    {
        private List<DataAxis<AxisItem, HeaderItem>> axis = new List<DataAxis<AxisItem, HeaderItem>>();

        public List<DataAxis<AxisItem, HeaderItem>> AxisList
        {
            get { return axis; }
            set { axis = value; }
        }
        
        public event LineOperationHandler LineRemoved;
        public event LineOperationHandler LineInserted;
        public event MoveLineOperationHandler LineMoved;
        public event MoveLineOperationHandler LineSwapped;
        public event CollapseLinesHandler CollapseLines;

        public int LevelCount { get { return axis.Count; } }
        /// <summary>
        /// Line count, read from the last level, which holds a position for every line.
        /// </summary>
        public int IndexCount { get { return axis[axis.Count - 1].Length; } }

        public bool HeadersMerged
        {
            get;
            set;
        }
        /// <summary>
        /// Inserts a cell at a line position. For each further level it covers across, it adds one
        /// empty slot per spanned line, so all levels keep the same length.
        /// </summary>
        public void InsertItem(DataAxisItem<HeaderItem> item, int level, int index)
        {
            axis[level].InsertByIndex(index, item);
            // don't add addtinal items along
            for (int i = level + 1; i < level + item.SpanAcross; i++)
            {
                for (int j = 0; j < item.SpanAlong; j++)
                    axis[i].InsertEmpty(index + j);
            }

        }
        public void AddItem(DataAxisItem<HeaderItem> item, int level)
        {
            // The position the new cell's first line takes, reused for the matching empty slots
            // below.
            int index = axis[level].Length;
            
            // add the item
            axis[level].Add(item);
            // don't add addtinal items along
            for (int i = level + 1; i < level + item.SpanAcross; i++)
            {
                for (int j = 0; j < item.SpanAlong; j++)
                    axis[i].InsertEmpty(index + j);
            }
        }

        internal void AddLevel(AxisItem axisItem)
        {
            var axis = new DataAxis<AxisItem, HeaderItem>();
            axis.Item = axisItem;
            this.axis.Add(axis);
        }
        /// <summary>
        /// Checks the given level and then each earlier level until a cell is found, so an empty
        /// slot resolves to the cell spanning across it. Returns null if no level has one.
        /// </summary>
        public DataAxisItem<HeaderItem> this[int level, int index]
        {
            get
            {
                DataAxisItem<HeaderItem> item = null;
                while (item == null && level >= 0)
                {
                    item = axis[level].GetByIndex(index);
                    level--;
                }
                return item;
            }
        }

        public DataAxisItem<HeaderItem> GetLeaf(int index)
        {
            return this[LevelCount - 1, index];
        }

        public void Remove(int index)
        {
            remove(index);

            if (LineRemoved != null)
                LineRemoved(index);
        }
        private void remove(int index)
        {
            for (int i = 0; i < LevelCount; i++)
                AxisList[i].RemoveByIndex(index);
        }

        /// <summary>
        /// Needs one header value per level; a mismatched count throws before anything changes.
        /// </summary>
        public void Insert(int index, List<HeaderItem> items)
        {
            if (items.Count != AxisList.Count)
                throw new ArgumentException("Number of items does not match dimension depth");
            insert(index, items);

            if (LineInserted != null)
                LineInserted(index);
        }
        private void insert(int index, List<HeaderItem> items)
        {
            for (int i = 0; i < LevelCount; i++)
                AxisList[i].InsertByIndex(index, new DataAxisItem<HeaderItem>(items[i]));
        }

        private void move(int indexFrom, int indexTo)
        {
            if (indexFrom == indexTo)
                return;
            // Values are read through the indexer, so a line that had empty slots is reinserted
            // with explicit cells at every level. indexTo is applied after the removal.
            List<HeaderItem> items = new List<HeaderItem>(LevelCount);
            for (int i = 0; i < LevelCount; i++)
            {
                items.Add(this[i, indexFrom].Item);
            }
            remove(indexFrom);
            insert(indexTo, items);
        }

        private void swap(int indexFrom, int indexTo)
        {
            if (indexFrom == indexTo)
                return;
            for (int i = 0; i < LevelCount; i++)
                AxisList[i].Swap(indexFrom, indexTo);
        }
        public void Move(int indexFrom, int indexTo)
        {
            if (indexFrom == indexTo)
                return;

            move(indexFrom, indexTo);

            if (LineMoved != null)
                LineMoved(indexFrom, indexTo);
        }
        public void Swap(int indexA, int indexB)
        {
            if (indexA == indexB)
                return;
            swap(indexA, indexB);

            if (LineSwapped != null)
                LineSwapped(indexA, indexB);
        }

        /// <summary>
        /// Replaces lines from..to-1 with summary lines: one line without a break level, otherwise
        /// one per distinct value at breakLevel, with null values grouped under totalItem. Returns
        /// the change in line count; for example, five lines with two break values give 2 - 5 = -3.
        /// </summary>
        public int Collapse(HeaderItem totalItem, int level, int breakLevel, int from, int to, CollapseMode collapseMode, float percentile)
        {
            Dictionary<HeaderItem, int> breakItemBreakIndex = new Dictionary<HeaderItem, int>();
            List<HeaderItem> breakItems = new List<HeaderItem>();            
            List<List<int>> ranges = new List<List<int>>();
            // Computed before breakLevel changes. A break level at or before level means no
            // grouping, and breakLevel then becomes LevelCount so the total cell spans every
            // remaining level.
            bool hasBreakIndex = breakLevel < LevelCount && breakLevel > level;
            if (breakLevel <= level)
            {
                // break level is the leaf level
                breakLevel = LevelCount;
            }
            if (!hasBreakIndex)
                ranges.Add(new List<int>());

            for (int l = from; l < to; l++)
            {
                var breakIndex = 0;
                if (hasBreakIndex)
                {
                    HeaderItem breakItem = this[breakLevel, l].Item;
                    if (breakItem == null)
                        breakItem = totalItem;

                    // assign an index for each breakItem
                    if (!breakItemBreakIndex.TryGetValue(breakItem, out breakIndex))
                    {
                        breakIndex = ranges.Count;
                        ranges.Add(new List<int>());
                        breakItems.Add(breakItem);
                        breakItemBreakIndex[breakItem] = breakIndex;
                    }
                }
                ranges[breakIndex].Add(l);
            }
            // Cells of earlier levels covering the first collapsed line grow so they also cover
            // the summary lines, which are inserted at position to.
            for (int i = 0; i < level; i++)
                this[i, from].SpanAlong += ranges.Count;
            InsertItem(new DataAxisItem<HeaderItem>(totalItem) { SpanAlong = ranges.Count, SpanAcross = breakLevel - level }, level, to);

            // Each group gets a cell at breakLevel spanning the remaining levels. It is titled
            // with the group's break value, or the default value for the totalItem group.
            if (hasBreakIndex)
            {
                for (int i = 0; i < ranges.Count; i++)
                {
                    HeaderItem compoundTitle = breakItems[i];
                    if (compoundTitle.Equals(totalItem))
                        compoundTitle = default(HeaderItem);
                    InsertItem(new DataAxisItem<HeaderItem>(compoundTitle) { SpanAcross = LevelCount - breakLevel }, breakLevel, to + i);
                }
            }

            // Subscribers receive the ranges of original line positions before those lines are
            // removed.
            if (CollapseLines != null)
                CollapseLines(ranges, from, to, collapseMode, percentile);

            // Lines are removed from the end backwards so earlier positions stay valid; the
            // summary lines then slide down to start at from.
            for (int j = to - 1; j >= from; j--)
                remove(j);

            return ranges.Count - (to - from);
        }

        /// <summary>
        /// Makes this dimension follow the template's lines, with a null own value matching any
        /// template value. Leading levels are dropped until the depths match. Each template line is
        /// then matched, moved into place or inserted, and surplus trailing lines are removed, all
        /// through the public methods so the events fire.
        /// </summary>
        public void ForceTo(DataDimension<AxisItem, HeaderItem> template)
        {
            while (LevelCount > template.LevelCount)
            {
                axis.RemoveAt(0);
            }
            // Fewer levels than the template cannot be corrected here.
            if (LevelCount != template.LevelCount)
                throw new ArgumentException("Dimension must have same depth as template");

            for (int i = 0; i < template.IndexCount; i++)
            {
                List<HeaderItem> items = new List<HeaderItem>(template.LevelCount);
                var same = true;
                for (int j = 0; j < template.LevelCount; j++)
                {
                    items.Add(template[j, i].Item);
                    if (i < IndexCount)
                    {
                        if (this[j, i].Item == null)
                            continue;
                        if (this[j, i].Item.Equals(template[j, i].Item))
                            continue;
                    }
                    same = false;
                }
                if (same)
                    continue;

                var found = false;
                for (int j = i + 1; j < IndexCount; j++)
                {
                    var same2 = true;
                    for (int k = 0; k < template.LevelCount; k++)
                    {
                        if (this[k, j].Item == null)
                            continue;
                        if (!this[k, j].Item.Equals(template[k, i].Item))
                            same2 = false;
                    }
                    if (same2)
                    {
                        Move(j, i);
                        found = true;
                        break;
                    }
                }
                if (!found)
                    Insert(i, items);
            }
            while (IndexCount > template.IndexCount)
            {
                Remove(IndexCount - 1);
            }
        }

        public void UnmergeHeaders()
        {
            if (!HeadersMerged)
                return;
            for (int i = 0; i < LevelCount; i++)
            {
                AxisList[i].UnmergeHeaders();
            }
            HeadersMerged = false;
        }
        /// <summary>
        /// Merges level 0 over all lines, then each deeper level only within the line range of each
        /// cell of the level above, so merged cells never cross a parent cell's boundary.
        /// </summary>
        public void MergeHeaders()
        {
            AxisList[0].MergeHeaders(0, IndexCount);
            for (int i = 1; i < LevelCount; i++)
            {
                int j = 0;
                for (int k = 0; k < AxisList[i - 1].Count; k++)
                {
                    DataAxisItem<HeaderItem> headerInfo = AxisList[i - 1][k];
                    AxisList[i].MergeHeaders(j, j + headerInfo.SpanAlong);
                    j += headerInfo.SpanAlong;
                }
            }
            HeadersMerged = true;
        }
        public void SortHeaders()
        {
            sortHeaders(0, IndexCount - 1);
        }

        /// <summary>
        /// Returns the first non-zero CompareTo result, level by level. Levels where either value
        /// is null are skipped, so such lines can compare equal.
        /// </summary>
        private int compareItems(int indexA, int indexB)
        {
            for (int i = 0; i < LevelCount; i++)
            {
                if (this[i, indexA].Item != null && this[i, indexB].Item != null)
                {
                    int compare = this[i, indexA].Item.CompareTo(this[i, indexB].Item);
                    if (compare != 0)
                        return compare;
                }
            }
            return 0;
        }
        /// <summary>
        /// Quicksort over line positions using the public Swap, so each exchange raises
        /// LineSwapped.
        /// </summary>
        private void sortHeaders(int left, int right)
        {
            int i = left;
            int j = right;
            int pivot = (left + right) / 2;

            while (i <= j)
            {
                while (compareItems(i, pivot) < 0) i++;
                while (compareItems(j, pivot) > 0) j--;

                if (i <= j)
                {
                    Swap(i, j);
                    // The pivot shouldn't be changed while switching
                    if (pivot == i)
                        pivot = j;
                    else if (pivot == j)
                        pivot = i;

                    i++;
                    j--;
                }
            }
            if (left < j)
                sortHeaders(left, j);
            if (i < right)
                sortHeaders(i, right);
        }

        public int GetSplitOnIndex(int index)
        {
            int breakLevel = LevelCount;
            for (int i = 0; i < LevelCount; i++)
            {
                if (axis[i].IsItemBaseIndex(index))
                    break;
                else
                    breakLevel--;
            }
            return breakLevel;
        }
        /// <summary>
        /// Copies every level and the merged flag; the new object starts with no event subscribers.
        /// </summary>
        public DataDimension<AxisItem, HeaderItem> Clone()
        {
            var clone = new DataDimension<AxisItem, HeaderItem>();

            foreach (var item in AxisList)
                clone.AxisList.Add(item.Clone());
            clone.HeadersMerged = HeadersMerged;
            return clone;
        }
    }
}

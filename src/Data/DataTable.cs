/*
 * Holds a two-dimensional grid of float values whose shape is described by a column DataDimension
 * and a row DataDimension, with cells[x, y] addressing column line x and row line y. The table
 * subscribes to both dimensions' line events and rewrites the grid whenever a line is inserted,
 * removed, moved, swapped or collapsed, so the grid stays aligned with the headers. Totals and
 * subtotals are made by inserting header items into a dimension, inserting matching NaN-filled
 * grid lines, and then writing sums, averages or counts into them. The grid is created lazily on
 * the first cell write, and NaN marks a cell with no value.
 */
using System;
using System.Collections.Generic;

using WelleLia.CubeBrowser.Structure;

namespace WelleLia.CubeBrowser.Data
{
    /// <summary>
    /// Concrete table whose axis items and header items are both UInt32.
    /// </summary>
    public class DataTable : DataTable<UInt32, UInt32>
    {
        public DataTable()
        {
        }
    }
    /// <summary>
    /// HeaderItem needs Equals to match total headers and break headers, and CompareTo because
    /// SwapRowDimension orders rows with Comparer&lt;HeaderItem&gt;.Default.
    /// </summary>
    public class DataTable<AxisItem, HeaderItem> where HeaderItem : IEquatable<HeaderItem>, IComparable<HeaderItem>
    {
        public DataDimension<AxisItem, HeaderItem> ColDim { get; private set; }

        public DataDimension<AxisItem, HeaderItem> RowDim { get; private set; }

        /// <summary>
        /// Null until the first write through the indexer, or a Clone of a table that had cells,
        /// and every line handler returns early while it is null. The first index follows ColDim
        /// lines and the second follows RowDim lines.
        /// </summary>
        protected float[,] cells { get; set; }

        /// <summary>
        /// Width and Height come from the dimensions, not from the array, so they can differ from
        /// the lengths of cells until fixCellSize grows it. The removal handlers never shrink the
        /// array.
        /// </summary>
        public int Width { get { return ColDim.IndexCount; } }
        public int Height { get { return RowDim.IndexCount; } }

        public DataTable()
            : this(new DataDimension<AxisItem, HeaderItem>(), new DataDimension<AxisItem, HeaderItem>()) { }

        /// <summary>
        /// The dimensions are kept by reference, not copied. Any other table built on the same
        /// objects, such as one from EmptyClone or Clone, also reacts to their events and updates
        /// its own grid.
        /// </summary>
        public DataTable(DataDimension<AxisItem, HeaderItem> colDim, DataDimension<AxisItem, HeaderItem> rowDim)
        {
            ColDim = colDim;
            RowDim = rowDim;

            ColDim.LineRemoved += ColDim_LineRemoved;
            RowDim.LineRemoved += RowDim_LineRemoved;
            ColDim.LineInserted += ColDim_LineInserted;
            RowDim.LineInserted += RowDim_LineInserted;
            ColDim.LineMoved += ColDim_LineMoved;
            RowDim.LineMoved += RowDim_LineMoved;
            ColDim.LineSwapped += ColDim_LineSwapped;
            RowDim.LineSwapped += RowDim_LineSwapped;
            ColDim.CollapseLines += ColDim_CollapseLines;
            RowDim.CollapseLines += RowDim_CollapseLines;
        }

        /// <summary>
        /// Exchanges two whole columns along the first array index, across every row. Example:
        /// swapping 0 and 2 in a 3-column grid turns column order 0,1,2 into 2,1,0.
        /// </summary>
        private void ColDim_LineSwapped(int indexFrom, int indexTo)
        {
            if (cells == null)
                return;
            for (int i = 0; i < cells.GetLength(1); i++)
            {
                float store = this.cells[indexTo, i];
                this.cells[indexTo, i] = this.cells[indexFrom, i];
                this.cells[indexFrom, i] = store;
            }
        }

        /// <summary>
        /// Same exchange as ColDim_LineSwapped, but along the second index, so two rows are
        /// exchanged across every column.
        /// </summary>
        private void RowDim_LineSwapped(int indexFrom, int indexTo)
        {
            if (cells == null)
                return;
            for (int i = 0; i < cells.GetLength(0); i++)
            {
                float store = this.cells[i, indexTo];
                this.cells[i, indexTo] = this.cells[i, indexFrom];
                this.cells[i, indexFrom] = store;
            }
        }

        /// <summary>
        /// Moves one column to a new position and shifts the columns between by one, keeping the
        /// array size. Example: moving 1 to 3 in columns 0,1,2,3 gives 0,2,3,1, and moving 3 to 1
        /// gives 0,3,1,2. The moved column is copied aside first because the shift overwrites its
        /// slot.
        /// </summary>
        private void ColDim_LineMoved(int indexFrom, int indexTo)
        {
            if (cells == null)
                return;
            float[] storedCol = new float[cells.GetLength(1)];
            for (int i = 0; i < cells.GetLength(1); i++)
                storedCol[i] = cells[indexFrom, i];

            if (indexFrom > indexTo)
            {
                // Moving left: the shift runs from right to left, starting at the saved slot, so
                // no column is overwritten before it has been copied.
                for (int i = indexFrom - 1; i >= indexTo; i--)
                    for (int j = 0; j < cells.GetLength(1); j++)
                        cells[i + 1, j] = cells[i, j];
            }
            else
            {
                // Moving right: the shift runs from left to right, starting at the saved slot
                // indexFrom.
                for (int i = indexFrom; i < indexTo; i++)
                    for (int j = 0; j < cells.GetLength(1); j++)
                        cells[i, j] = cells[i + 1, j];
            }

            for (int i = 0; i < cells.GetLength(1); i++)
                cells[indexTo, i] = storedCol[i];
        }

        /// <summary>
        /// Row counterpart of ColDim_LineMoved, moving along the second index with the same shift
        /// directions.
        /// </summary>
        private void RowDim_LineMoved(int indexFrom, int indexTo)
        {
            if (cells == null)
                return;

            float[] storedRow = new float[cells.GetLength(0)];
            for (int i = 0; i < cells.GetLength(0); i++)
                storedRow[i] = cells[i, indexFrom];

            if (indexFrom > indexTo)
            {
                for (int i = indexFrom - 1; i >= indexTo; i--)
                    for (int j = 0; j < cells.GetLength(0); j++)
                        cells[j, i + 1] = cells[j, i];
            }
            else
            {
                for (int i = indexFrom; i < indexTo; i++)
                    for (int j = 0; j < cells.GetLength(0); j++)
                        cells[j, i] = cells[j, i + 1];
            }

            for (int i = 0; i < cells.GetLength(0); i++)
                cells[i, indexTo] = storedRow[i];
        }

        /// <summary>
        /// Routes an insertion made by addTotals to the matching handler, because addTotals inserts
        /// the grid lines itself after adding header items.
        /// </summary>
        private void Dim_LineInserted(bool column, int index)
        {
            if (column)
                ColDim_LineInserted(index);
            else
                RowDim_LineInserted(index);
        }

        /// <summary>
        /// Rebuilds the grid one row taller with a NaN row at index. Rows before index keep their
        /// position and the rest move down by one. Example: index 1 in rows a,b,c gives a,NaN,b,c.
        /// Index may equal the old row count, which appends.
        /// </summary>
        private void RowDim_LineInserted(int index)
        {
            if (cells == null)
                return;
            float[,] newCells = new float[cells.GetLength(0), cells.GetLength(1) + 1];
            for (int i = 0; i < cells.GetLength(0); i++)
                for (int j = 0; j < index; j++)
                    newCells[i, j] = cells[i, j];
            for (int i = 0; i < cells.GetLength(0); i++)
                newCells[i, index] = float.NaN;
            for (int i = 0; i < cells.GetLength(0); i++)
                for (int j = index; j < cells.GetLength(1); j++)
                    newCells[i, j + 1] = cells[i, j];
            cells = newCells;
        }

        /// <summary>
        /// Column counterpart of RowDim_LineInserted: a NaN column goes in at index and later
        /// columns shift right by one.
        /// </summary>
        private void ColDim_LineInserted(int index)
        {
            if (cells == null)
                return;
            float[,] newCells = new float[cells.GetLength(0) + 1, cells.GetLength(1)];
            for (int i = 0; i < index; i++)
                for (int j = 0; j < cells.GetLength(1); j++)
                    newCells[i, j] = cells[i, j];
            for (int i = 0; i < cells.GetLength(1); i++)
                newCells[index, i] = float.NaN;
            for (int i = index; i < cells.GetLength(0); i++)
                for (int j = 0; j < cells.GetLength(1); j++)
                    newCells[i + 1, j] = cells[i, j];
            cells = newCells;
        }

        /// <summary>
        /// Shifts every column after index one place left to close the gap. The array keeps its
        /// size, so the last column keeps its previous values. The loops stop at the smaller of
        /// Width/Height and the array lengths.
        /// </summary>
        private void ColDim_LineRemoved(int index)
        {
            if (cells == null)
                return;
            for (int x = index; x < this.Width && x < cells.GetLength(0) - 1; x++)
                for (int y = 0; y < this.Height && y < cells.GetLength(1); y++)
                    cells[x, y] = cells[x + 1, y];
        }

        /// <summary>
        /// Row counterpart of ColDim_LineRemoved, shifting the rows after index up by one along the
        /// second array index.
        /// </summary>
        private void RowDim_LineRemoved(int index)
        {
            if (cells == null)
                return;
            for (int x = 0; x < this.Width && x < cells.GetLength(0); x++)
                for (int y = index; y < this.Height && y < cells.GetLength(1) - 1; y++)
                    cells[x, y] = cells[x, y + 1];
        }

        /// <summary>
        /// Both collapse handlers forward to all_CollapseLines with a flag telling which dimension
        /// collapsed.
        /// </summary>
        void ColDim_CollapseLines(List<List<int>> ranges, int from, int to, CollapseMode collapseMode, float percentile)
        {
            all_CollapseLines(true, ranges, from, to, collapseMode, percentile);
        }

        void RowDim_CollapseLines(List<List<int>> ranges, int from, int to, CollapseMode collapseMode, float percentile)
        {
            all_CollapseLines(false, ranges, from, to, collapseMode, percentile);
        }

        /// <summary>
        /// Each ranges entry lists the line indexes that become one result line. from and to bound
        /// the block being replaced, with to exclusive as the shift below assumes. percentileFactor
        /// is read on a 0 to 100 scale.
        /// </summary>
        void all_CollapseLines(bool column, List<List<int>> ranges, int from, int to, CollapseMode collapseMode, float percentileFactor)
        {
            if (cells == null)
                return;
            /*  For each collapsed row (every 'ranges' entry) 
             *  0. accumulate totals in a dictionary that maps a row index to a list of values it was replacing (to facilitate e.g. average&sorting), then sort lists
             *  1. while accumulating, count non-nan per cell --> count
             *  2. while accumulating, track min per cell (when count==0) --> min
             *  3. while accumulating, track max per cell (when count==0) --> max
             *  4. when accumulation is done, from the sorted lists select P'th item --> percentile
             * after (all of this done for every collapsed row):
             *  1. move rows to make place for collapsed rows
             *  2. copy calculated cell values for collapsed rows to cells
            */
            DataDimension<AxisItem, HeaderItem> dim = GetDim(column);
            DataDimension<AxisItem, HeaderItem> otherDim = GetDim(!column);
            List<float[]> totals = new List<float[]>();
            List<int[]> counts = new List<int[]>();
            List<float[]> mins = new List<float[]>();
            List<float[]> maxes = new List<float[]>();
            List<float[]> percentiles = new List<float[]>();

            int maxItem; int maxOtherItem;
            // Statistics for all ranges are computed before any cell is moved or written, so later
            // ranges still read the original values.
            for (int rangeIdx = 0; rangeIdx < ranges.Count; rangeIdx++)
            {
                float[] storeTotal = new float[otherDim.IndexCount];
                int[] storeCount = new int[otherDim.IndexCount];
                float[] minPerOtherItem = makeNanArray(otherDim.IndexCount);
                float[] maxPerOtherItem = makeNanArray(otherDim.IndexCount);
                float[] percentilePerOtherItem = makeNanArray(otherDim.IndexCount);
                // Only items with at least one non-NaN value get a key here. The others keep count
                // 0, total 0, and NaN for min, max and percentile.
                Dictionary<int, List<float>> cellDict = new Dictionary<int, List<float>>();
                foreach (int i in ranges[rangeIdx])
                {
                    for (int y = 0; y < otherDim.IndexCount; y++)
                    {
                        // Through the flip indexer, y runs over the other dimension and i is the
                        // line in the collapsing one.
                        float currVal = this[y, i, column];
                        if (!float.IsNaN(currVal))
                        {
                            storeTotal[y] += currVal;
                            if (cellDict.ContainsKey(y))
                                cellDict[y].Add(currVal);
                            else
                                cellDict.Add(y, new List<float>() { currVal });
                        }
                    }
                }

                foreach (var kv in cellDict)
                {
                    int idx = kv.Key;
                    List<float> value = kv.Value;
                    // Sorting lets min, max and the percentile be read by position.
                    value.Sort();
                    int count = value.Count;
                    storeCount[idx] = count;
                    if (count > 0)
                    {
                        minPerOtherItem[idx] = value[0];
                        maxPerOtherItem[idx] = value[count - 1];
                        // Nearest-rank percentile on the sorted list. Example: 5 values at 50 give
                        // ceil(2.5)-1 = 2, the middle value. A factor of 0 gives -1, which is
                        // clamped to the smallest value, and 100 gives 4, the largest.
                        int percentileIndex = (int)Math.Ceiling(count*(percentileFactor/100.0)) - 1;
                        if (percentileIndex < 0)
                            percentileIndex = 0;
                        
                        percentilePerOtherItem[idx] = value[percentileIndex];

                    }
                }

                percentiles.Add(percentilePerOtherItem);
                totals.Add(storeTotal);
                counts.Add(storeCount);
                mins.Add(minPerOtherItem);
                maxes.Add(maxPerOtherItem);
            }



            // maxItem is the array length along the collapsing dimension, and maxOtherItem the
            // length along the other one.
            maxItem = cells.GetLength(column ? 0 : 1);
            maxOtherItem = cells.GetLength(column ? 1 : 0);


            /*  Move 
                 from, from + 1, ... from + (to - from) - count  (which is index + 0, index + 1, ... , index + 0 + to - from - count; counted in `index` steps)
                  to to + count, to + count + 1 ... to + count + to - from - count  (which is index + count + 0, index + count + 1, ... , index + count + 0 + to - from - count; counted in `index` steps)
               in either `y` (if column==false) or `x` (if column==true), `count` ... number of collapsed rows.
             */

            int v = to - from - ranges.Count;
            for (int i = from + ranges.Count; i < maxItem - v; i++)
                for (int j = 0; j < maxOtherItem; j++)
                {
                    if (column)
                        cells[i, j] = cells[i + v, j];
                    else
                        cells[j, i] = cells[j, i + v];
                }

            for (int i = 0; i < ranges.Count; i++)
            {
                float[] storeTotal = totals[i];
                int[] storeCount = counts[i];
                float[] minPerOtherItem = mins[i];
                float[] maxPerOtherItem = maxes[i];
                float[] percentilePerOtherItem = percentiles[i];

                for (int j = 0; j < otherDim.IndexCount; j++)
                {
                    float val = storeTotal[j];
                    // Average turns a zero count into NaN, and Count writes the count as a float.
                    // Any mode not listed here keeps the plain sum of the non-NaN values.
                    switch (collapseMode)
                    {
                        case CollapseMode.Average:
                            val = storeCount[j] > 0 ? val / storeCount[j] : float.NaN;
                            break;
                        case CollapseMode.Count:
                            val = storeCount[j];
                            break;
                        case CollapseMode.Min:
                            val = minPerOtherItem[j];
                            break;
                        case CollapseMode.Max:
                            val = maxPerOtherItem[j];
                            break;
                        case CollapseMode.Percentile:
                            val = percentilePerOtherItem[j];
                            break;
                    }

                    // Written through the indexer setter, which first grows the grid if the
                    // dimensions have outgrown it.
                    this[j, from + i, column] = val;
                }
            }
        }


        /// <summary>
        /// Bounds are checked against the array, not against Width/Height. Reading before any write
        /// throws, while writing first calls fixCellSize so the grid exists and is at least as
        /// large as both dimensions.
        /// </summary>
        public float this[int x, int y]
        {
            get
            {
                if (cells == null)
                    throw new Exception("Cell table not initialized yet");
                if (x < 0 || x >= cells.GetLength(0))
                    throw new IndexOutOfRangeException("x");
                if (y < 0 || y >= cells.GetLength(1))
                    throw new IndexOutOfRangeException("y");
                return cells[x, y];
            }
            set
            {
                fixCellSize();
                if (x < 0 || x >= cells.GetLength(0))
                    throw new IndexOutOfRangeException("x");
                if (y < 0 || y >= cells.GetLength(1))
                    throw new IndexOutOfRangeException("y");
                cells[x, y] = value;
            }
        }

        /// <summary>
        /// flip swaps the two arguments. Callers can pass (other-dimension index, line index,
        /// column) and reach cells[line, other] for columns or cells[other, line] for rows with the
        /// same code.
        /// </summary>
        public float this[int x, int y, bool flip]
        {
            get { return flip ? this[y, x] : this[x, y]; }
            set { if (flip) this[y, x] = value; else this[x, y] = value; }
        }

        public DataDimension<AxisItem, HeaderItem> GetDim(bool column)
        {
            return column ? ColDim : RowDim;
        }

        /// <summary>
        /// Allocates the grid on first use and grows it when either dimension has more lines than
        /// the array; it never shrinks. Existing cells are copied to the same coordinates and new
        /// ones start at 0, not NaN. Example: a 3x2 grid whose dimensions are now 4x2 becomes 4x2
        /// with column 3 all zeros.
        /// </summary>
        private void fixCellSize()
        {
            if (cells == null)
            {
                cells = new float[ColDim.IndexCount, RowDim.IndexCount];
            }
            else if (cells.GetLength(0) < ColDim.IndexCount || cells.GetLength(1) < RowDim.IndexCount)
            {
                //add
                float[,] newCells = new float[ColDim.IndexCount, RowDim.IndexCount];
                for (int i = 0; i < cells.GetLength(0) && i < ColDim.IndexCount; i++)
                {
                    for (int j = 0; j < cells.GetLength(1) && j < RowDim.IndexCount; j++)
                    {
                        newCells[i, j] = cells[i, j];
                    }
                }
                cells = newCells;
            }
        }

        public void MergeHeaders()
        {
            ColDim.MergeHeaders();
            RowDim.MergeHeaders();
        }

        /// <summary>
        /// Defaulting breakLevel to LevelCount disables break groups, so a single total line is
        /// added for each group.
        /// </summary>
        public virtual void AddColTotals(HeaderItem totalItem)
        {
            AddColTotals(totalItem, ColDim.LevelCount, true, true);
        }

        public virtual void AddColTotals(HeaderItem totalItem, bool grandTotals, bool subTotals)
        {
            AddColTotals(totalItem, ColDim.LevelCount, grandTotals, subTotals);
        }

        /// <summary>
        /// Grand totals run first. ColDim.IndexCount is then read again for the subtotal pass, so
        /// that pass covers the new total lines too; addSubTotals skips them because their header
        /// equals totalItem.
        /// </summary>
        public virtual void AddColTotals(HeaderItem totalItem, int breakLevel, bool grandTotals, bool subTotals)
        {
            if (grandTotals)
                addTotals(true, totalItem, 0, breakLevel, 0, ColDim.IndexCount);
            if (subTotals)
                addSubTotals(true, totalItem, 1, breakLevel, 0, ColDim.IndexCount);
        }

        public virtual void AddRowTotals(HeaderItem totalItem)
        {
            AddRowTotals(totalItem, RowDim.LevelCount, true, true);
        }

        public virtual void AddRowTotals(HeaderItem totalItem, bool grandTotals, bool subTotals)
        {
            AddRowTotals(totalItem, RowDim.LevelCount, grandTotals, subTotals);
        }

        /// <summary>
        /// Row counterpart of AddColTotals, with the same order and defaults.
        /// </summary>
        public virtual void AddRowTotals(HeaderItem totalItem, int breakLevel, bool grandTotals, bool subTotals)
        {
            if (grandTotals)
                addTotals(false, totalItem, 0, breakLevel, 0, RowDim.IndexCount);
            if (subTotals)
                addSubTotals(false, totalItem, 1, breakLevel, 0, RowDim.IndexCount);
        }

        /// <summary>
        /// Walks the header items on level - 1 across [from, to). For each item that is not itself
        /// a total, it adds totals for the item's span on this level and recurses one level deeper.
        /// Recursion stops once level reaches LevelCount.
        /// </summary>
        private void addSubTotals(bool column, HeaderItem totalItem, int level, int breakLevel, int from, int to)
        {
            DataDimension<AxisItem, HeaderItem> dim = GetDim(column);
            if (level >= dim.LevelCount)
                return;

            int i;
            for (i = from; i < to; )
            {
                // A null item at an index is stepped over one index at a time.
                DataAxisItem<HeaderItem> item = dim.AxisList[level - 1].GetByIndex(i);
                if (item == null)
                {
                    i++;
                    continue;
                }
                if (!item.Item.Equals(totalItem))
                {
                    // span is captured before addTotals grows the item's SpanAlong by the number
                    // of lines it inserts.
                    int span = item.SpanAlong;
                    addTotals(column, totalItem, level, breakLevel, i, i + span);
                    addSubTotals(column, totalItem, level + 1, breakLevel, i, i + span);

                    // Grows the range by the lines just inserted. Example: an item spanning 3 that
                    // gets 1 total line now spans 4, so to grows by 1 and i then jumps by 4, past
                    // the new total line.
                    to += (item.SpanAlong - span);
                }
                i += item.SpanAlong;
            }
        }

        /// <summary>
        /// Sums the lines in [from, to) of the chosen dimension for each item of the other
        /// dimension. It then inserts the total header on level at position to, together with one
        /// grid line per total, and writes the results there. With break grouping, a separate total
        /// is built for each distinct header on breakLevel.
        /// </summary>
        private void addTotals(bool column, HeaderItem totalItem, int level, int breakLevel, int from, int to)
        {
            if (level == breakLevel) // illegal
                return;
            if ((to - from) < 2)
                return;

            DataDimension<AxisItem, HeaderItem> dim = GetDim(column);
            DataDimension<AxisItem, HeaderItem> otherDim = GetDim(!column);

            // There is nothing to total when the first header on this level already covers the
            // whole range, for example from 0, to 4 and a header spanning 4.
            if (from + dim[level, from].SpanAlong >= to)
                return;

            Dictionary<HeaderItem, int> dictIndexes = new Dictionary<HeaderItem, int>();
            List<HeaderItem> secondLevelHeaders = new List<HeaderItem>();
            List<float[]> totals = new List<float[]>();
            List<int[]> counts = new List<int[]>();

            // Break groups are used only when breakLevel lies strictly between level and
            // LevelCount. Otherwise breakLevel is set to LevelCount, so the total header spans
            // down to the bottom level, and a single total is prepared.
            bool accumulateBreaks = breakLevel < dim.LevelCount && breakLevel > level;
            if (breakLevel <= level)
                breakLevel = dim.LevelCount;
            if (!accumulateBreaks)
            {
                totals.Add(new float[otherDim.IndexCount]);
                counts.Add(new int[otherDim.IndexCount]);
            }

            for (int i = from; i < to; i++)  // we compute totals for each top-level header spanning i
            {
                int breakIndex = 0;
                if (accumulateBreaks)
                {
                    HeaderItem breakHeader = dim[breakLevel, i].Item;
                    // Groups are numbered in the order their header is first met, and dictIndexes
                    // keeps that number.
                    if (!dictIndexes.TryGetValue(breakHeader, out breakIndex))
                    {
                        breakIndex = totals.Count;
                        totals.Add(new float[otherDim.IndexCount]);
                        counts.Add(new int[otherDim.IndexCount]);
                        secondLevelHeaders.Add(breakHeader);
                        dictIndexes[breakHeader] = breakIndex;
                    }
                }
                // Without break groups, breakIndex stays 0, the single total.
                float[] storeTotal = totals[breakIndex];
                int[] storeCount = counts[breakIndex];

                for (int j = 0; j < otherDim.IndexCount; j++)
                {
                    float val = this[j, i, column];
                    if (!float.IsNaN(val))
                    {
                        storeTotal[j] += val;
                        storeCount[j]++;
                    }
                }
            }

            for (int i = 0; i < level; i++) // we mark totals lines enlarge the parent headers
                dim[i, from].SpanAlong += totals.Count;

            // The total header spans totals.Count lines and the levels from level down to
            // breakLevel - 1. Example: level 1 and breakLevel 3 give SpanAcross 2.
            dim.InsertItem(new DataAxisItem<HeaderItem>(totalItem) { SpanAlong = totals.Count, SpanAcross = breakLevel - level }, level, to);


            if (accumulateBreaks)
            {
                for (int i = 0; i < totals.Count; i++)
                {
                    // One header per break group goes under the total header, spanning the levels
                    // below breakLevel, and each gets its own NaN grid line at to + i.
                    dim.InsertItem(new DataAxisItem<HeaderItem>(secondLevelHeaders[i]) { SpanAcross = dim.LevelCount - breakLevel }, breakLevel, to + i);
                    Dim_LineInserted(column, to + i);
                }
            }
            else
                Dim_LineInserted(column, to);

            for (int i = 0; i < totals.Count; i++)
            {
                for (int j = 0; j < otherDim.IndexCount; j++)
                {
                    float val = totals[i][j];
                    // A break header implementing ICompositionalItem can ask for Average, which is
                    // NaN when nothing was counted, or for Count. Every other case writes the sum.
                    if (accumulateBreaks && secondLevelHeaders[i] is ICompositionalItem && ((ICompositionalItem)secondLevelHeaders[i]).CompositionMode != ItemCompositionMode.NA)
                    {
                        if (((ICompositionalItem)secondLevelHeaders[i]).CompositionMode == ItemCompositionMode.Average)
                            val = counts[i][j] > 0 ? totals[i][j] / counts[i][j] : float.NaN;
                        else if (((ICompositionalItem)secondLevelHeaders[i]).CompositionMode == ItemCompositionMode.Count)
                            val = counts[i][j];
                    }

                    this[j, to + i, column] = val;

                }
            }
        }

        /// <summary>
        /// Collapses lines of one dimension by handing ranges to dim.Collapse, and level 0 covers
        /// the whole dimension in one call. Otherwise each header item on collapseLevel - 1 is
        /// collapsed over its own span. The grid itself is updated by all_CollapseLines when the
        /// dimension raises CollapseLines.
        /// </summary>
        public void Collapse(bool column, HeaderItem totalItem, int collapseLevel, int breakLevel, CollapseMode collapseMode, bool removeAxis, float percentile = 0)
        {
            DataDimension<AxisItem, HeaderItem> dim = GetDim(column);

            if (collapseLevel == 0)
            {
                dim.Collapse(totalItem, collapseLevel, breakLevel, 0, dim.IndexCount, collapseMode, percentile);
                return;
            }

            int i;
            for (i = 0; i < dim.AxisList[collapseLevel - 1].Length; )
            {
                DataAxisItem<HeaderItem> axisItem = dim.AxisList[collapseLevel - 1].GetByIndex(i);
                if (axisItem == null)
                {
                    i++;
                    continue;
                }
                // Items with a null Item are collapsed too; only items equal to totalItem are left
                // as they are.
                if (axisItem.Item == null || !axisItem.Item.Equals(totalItem))
                {
                    int spanAlong = axisItem.SpanAlong;
                    dim.Collapse(totalItem, collapseLevel, breakLevel, i, i + spanAlong, collapseMode, percentile);
                }
                // SpanAlong is read after the collapse, so the step uses the span that
                // dim.Collapse left on the item.
                i += axisItem.SpanAlong;
            }
            // Removes the axis at collapseLevel only after every span has been collapsed.
            if (removeAxis)
                dim.AxisList.RemoveAt(collapseLevel);
        }

        /// <summary>
        /// NaN rather than 0 marks an item with no values, and the collapse results keep that mark.
        /// </summary>
        private float[] makeNanArray(int length)
        {
            float[] ret = new float[length];
            for (int i = 0; i < length; i++)
                ret[i] = float.NaN;
            return ret;
        }


        /// <summary>
        /// Moves all five handlers from the old column dimension to replacement. cells is left
        /// unchanged, so replacement must describe the same column order as the grid's first index.
        /// </summary>
        public void SwapColDimension(DataDimension<AxisItem, HeaderItem> replacement)
        {
            ColDim.LineRemoved -= ColDim_LineRemoved;
            ColDim.LineInserted -= ColDim_LineInserted;
            ColDim.LineMoved -= ColDim_LineMoved;
            ColDim.LineSwapped -= ColDim_LineSwapped;
            ColDim.CollapseLines -= ColDim_CollapseLines;
            ColDim = replacement;
            ColDim.LineRemoved += ColDim_LineRemoved;
            ColDim.LineInserted += ColDim_LineInserted;
            ColDim.LineMoved += ColDim_LineMoved;
            ColDim.LineSwapped += ColDim_LineSwapped;
            ColDim.CollapseLines += ColDim_CollapseLines;
        }

        /// <summary>
        /// Merges the current rows with the rows of replacement like two sorted lists, copying each
        /// old row's cells to its position in the new order. Old rows that replacement lacks are
        /// inserted into it, and replacement rows with no old data keep zeros. Example: old A,C and
        /// replacement A,B give A (copied), B (zeros) and C (copied and inserted). When replacement
        /// has any axes, the new array has room for the old rows plus the replacement rows.
        /// </summary>
        public void SwapRowDimension(DataDimension<AxisItem, HeaderItem> replacement)
        {
            int rl = this.cells.GetLength(1);
            if (replacement.AxisList.Count > 0)
                rl = this.cells.GetLength(1) + replacement.IndexCount;
            float[,] newRowDim = new float[this.cells.GetLength(0), rl];

            int i = 0, j = 0;
            // Rows are compared level by level, over levels 0 to RowDim.LevelCount - 1. Two null
            // items count as equal, and reachedLevel records the first level that differs.
            while (i < RowDim.IndexCount || j < replacement.IndexCount)
            {
                bool equal = true;
                int reachedLevel = 0;
                if (i >= RowDim.IndexCount || j >= replacement.IndexCount)
                    equal = false;
                else
                    for (int k = 0; k < RowDim.LevelCount; k++)
                        if (RowDim[k, i].Item != null || replacement[k, j].Item != null)
                            if (RowDim[k, i].Item == null || !RowDim[k, i].Item.Equals(replacement[k, j].Item))
                            {
                                equal = false;
                                reachedLevel = k;
                                break;
                            }

                bool oldIndexLarger = false;
                // The old row is placed here when replacement is exhausted, or when its differing
                // header sorts before replacement's under Comparer<HeaderItem>.Default.
                if (!equal && i < RowDim.IndexCount)
                    if (j >= replacement.IndexCount || Comparer<HeaderItem>.Default.Compare(RowDim[reachedLevel, i].Item, replacement[reachedLevel, j].Item) < 0)
                        oldIndexLarger = true;

                if (equal || oldIndexLarger)
                    for (int k = 0; k < cells.GetLength(0); k++)
                        newRowDim[k, j] = cells[k, i];

                // Equal rows advance both sides. An old row inserted into replacement also
                // advances both, so j moves past the inserted row. Otherwise only j moves, which
                // leaves that replacement row empty.
                if (equal)
                {
                    i++;
                    j++;
                }
                else if (oldIndexLarger)
                {
                    // The old row's header items, one per level, form the row inserted at j.
                    List<HeaderItem> row = new List<HeaderItem>();
                    for (int k = 0; k < RowDim.LevelCount; k++)
                        row.Add(RowDim[k, i].Item);
                    replacement.Insert(j, row);
                    j++;
                    i++;
                }
                else
                    j++;
            }

            // Handlers leave the old row dimension and join replacement only after the merged grid
            // is in place.
            RowDim.LineRemoved -= RowDim_LineRemoved;
            RowDim.LineInserted -= RowDim_LineInserted;
            RowDim.LineMoved -= RowDim_LineMoved;
            RowDim.LineSwapped -= RowDim_LineSwapped;
            RowDim.CollapseLines -= RowDim_CollapseLines;
            RowDim = replacement;
            this.cells = newRowDim;
            RowDim.LineRemoved += RowDim_LineRemoved;
            RowDim.LineInserted += RowDim_LineInserted;
            RowDim.LineMoved += RowDim_LineMoved;
            RowDim.LineSwapped += RowDim_LineSwapped;
            RowDim.CollapseLines += RowDim_CollapseLines;
        }

        /// <summary>
        /// Shares this table's dimension objects and starts with no grid; the grid is created on
        /// the first cell write.
        /// </summary>
        public DataTable<AxisItem, HeaderItem> EmptyClone()
        {
            return new DataTable<AxisItem, HeaderItem>(this.ColDim, this.RowDim);
        }

        /// <summary>
        /// Shares the dimensions but copies the cell values. A table without a grid yields a clone
        /// without one.
        /// </summary>
        public virtual DataTable<AxisItem, HeaderItem> Clone()
        {
            return new DataTable<AxisItem, HeaderItem>(this.ColDim, this.RowDim)
            {
                cells = (float[,])this.cells?.Clone()
            };
        }
    }
}

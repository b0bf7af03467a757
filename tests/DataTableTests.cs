/*
 * xUnit tests for DataTable, its dimensions and axes, checked through text renderings from
 * TableHelpers. The expected strings show each row as its header items joined by dots, a colon,
 * and its cells, with NaN for empty ones. Spans strings list each header level's items with their
 * spans, levels separated by a slash. Most tests start from Table(), whose rows are 1.10, 1.11 and
 * 2.20 over columns 100 and 101.
 */
using System.Collections.Generic;
using System.Linq;
using WelleLia.CubeBrowser.Data;
using Xunit;
using static TableHelpers;

public class DataTableTests
{
    [Fact]
    public void LineOperationsKeepHeadersAndCellsAligned()
    {
        var table = Table();
        Assert.Equal("1.10: 10 11 | 1.11: 20 NaN | 2.20: 30 31", Rows(table));

        // Inserting at row 1 shifts the later rows down, and the new row's cells are NaN.
        table.RowDim.Insert(1, new List<uint> { 1, 12 });
        Assert.Equal("1.10: 10 11 | 1.12: NaN NaN | 1.11: 20 NaN | 2.20: 30 31", Rows(table));

        table.RowDim.Remove(1);
        Assert.Equal("1.10: 10 11 | 1.11: 20 NaN | 2.20: 30 31", Rows(table));

        // Move(0, 2) takes row 0 out and puts it at index 2, so 1.10 ends up last.
        table.RowDim.Move(0, 2);
        Assert.Equal("1.11: 20 NaN | 2.20: 30 31 | 1.10: 10 11", Rows(table));

        table.RowDim.Swap(0, 1);
        Assert.Equal("2.20: 30 31 | 1.11: 20 NaN | 1.10: 10 11", Rows(table));

        // SortHeaders restores ascending header order whatever moves came before.
        table.RowDim.SortHeaders();
        Assert.Equal("1.10: 10 11 | 1.11: 20 NaN | 2.20: 30 31", Rows(table));

        table.ColDim.Swap(0, 1);
        // The column headers are swapped to 101 then 100, and every row's two cells swap with
        // them.
        Assert.Equal("101 100", table.ColDim[0, 0].Item + " " + table.ColDim[0, 1].Item);
        Assert.Equal("1.10: 11 10 | 1.11: NaN 20 | 2.20: 31 30", Rows(table));

        // an item inserted before others: the lines after it keep their items
        var axis = new DataAxis<uint, uint>();
        axis.Add(new DataAxisItem<uint>(1) { SpanAlong = 2 });
        axis.Add(new DataAxisItem<uint>(2));
        axis.Insert(0, new DataAxisItem<uint>(0));
        // Item 1 spans two lines, so after inserting 0 the axis has four lines reading 0, 1, 1, 2.
        Assert.Equal("0 1 1 2", string.Join(" ", Enumerable.Range(0, axis.Length).Select(i => axis.GetByIndex(i).Item)));
    }

    [Fact]
    public void MergeAndUnmergeHeaders()
    {
        var table = Table();
        table.MergeHeaders();
        // The two rows under header 1 share one merged header with span 2; the cells do not
        // change.
        Assert.Equal("1x2 2x1 / 10x1 11x1 20x1", Spans(table.RowDim));
        Assert.Equal("1.10: 10 11 | 1.11: 20 NaN | 2.20: 30 31", Rows(table));

        // Unmerging gives each row its own header of span 1 again.
        table.RowDim.UnmergeHeaders();
        Assert.Equal("1x1 1x1 2x1 / 10x1 11x1 20x1", Spans(table.RowDim));
        Assert.Equal("1.10: 10 11 | 1.11: 20 NaN | 2.20: 30 31", Rows(table));

        // the grand total's empty slot stays when unmerged
        table.MergeHeaders();
        // Only a grand total line is added: 10 + 20 + 30 = 60, and 11 + 31 = 42 with the NaN
        // skipped.
        table.AddRowTotals(999, true, false);
        table.RowDim.UnmergeHeaders();
        Assert.Equal("1.10: 10 11 | 1.11: 20 NaN | 2.20: 30 31 | 999.999: 60 42", Rows(table));

        // the unmerged headers still grow with a collapse under them
        table.Collapse(false, 999, 1, 0, CollapseMode.None, false);
        // Every row's level-1 header becomes 999; the 1.11 row's NaN reads 0, and the grand total
        // keeps 60 42.
        Assert.Equal("1.999: 10 11 | 1.999: 20 0 | 2.999: 30 31 | 999.999: 60 42", Rows(table));
    }

    [Fact]
    public void TotalsSumTheNonNaNCellsTheyCover()
    {
        var table = Table();
        table.MergeHeaders();
        // The sub-total 1.999 adds the merged rows under 1: 10 + 20 = 30, and 11 alone since NaN
        // is skipped.
        table.AddRowTotals(999);
        Assert.Equal("1.10: 10 11 | 1.11: 20 NaN | 1.999: 30 11 | 2.20: 30 31 | 999.999: 60 42", Rows(table));
        // The sub-total line joins header 1's merged span, which grows from 2 to 3.
        Assert.Equal("1x3 2x1 999x1^2 / 10x1 11x1 999x1 20x1", Spans(table.RowDim));

        table.AddColTotals(999, false, true);
        Assert.Equal(2, table.Width); // one level: no sub-totals

        table.AddColTotals(999);
        // The new column holds each row's sum, for example 10 + 11 = 21, 20 + NaN = 20, and 60 +
        // 42 = 102.
        Assert.Equal("1.10: 10 11 21 | 1.11: 20 NaN 20 | 1.999: 30 11 41 | 2.20: 30 31 61 | 999.999: 60 42 102", Rows(table));

        // the grand total's line has an empty slot under its header
        table.RowDim.Move(4, 0);
        Assert.Equal("999.999: 60 42 102 | 1.10: 10 11 21 | 1.11: 20 NaN 20 | 1.999: 30 11 41 | 2.20: 30 31 61", Rows(table));

        // a line inserted inside a merged header splits it; the part after it still takes its sub-total
        var split = new DataTable<uint, uint>(Dim(L(100)), Dim(L(1, 10), L(1, 11), L(1, 12)));
        split[0, 0] = 1; split[0, 1] = 2; split[0, 2] = 4;
        split.MergeHeaders();
        split.RowDim.Insert(1, new List<uint> { 1, 15 });
        split.AddRowTotals(999, false, true);
        // The sub-total 6 is 2 + 4; the 1 under 1.10, before the inserted line, is not included,
        // and no grand total line is added.
        Assert.Equal("1.10: 1 | 1.15: NaN | 1.11: 2 | 1.12: 4 | 1.999: 6", Rows(split));
    }

    [Fact]
    public void TotalsWithABreakLevelGiveALinePerBreakItem()
    {
        var table = new DataTable<uint, uint>(Dim(L(100)), Dim(L(1, 10), L(1, 11), L(2, 10)));
        table[0, 0] = 1; table[0, 1] = 2; table[0, 2] = 4;

        table.AddRowTotals(999, 1, true, false);

        // With break level 1 there is one total per level-1 item: 10 sums 1 + 4 = 5, and 11 sums
        // 2.
        Assert.Equal("1.10: 1 | 1.11: 2 | 2.10: 4 | 999.10: 5 | 999.11: 2", Rows(table));
    }

    [Fact]
    public void CollapseGivesOneLinePerParentWithTheModesValue()
    {
        // Parent 1 covers 6, NaN, 1 and 2, so NaN is skipped: sum 9, count 3, average 3, min 1,
        // max 6, and 50th percentile 2. Parent 2 has only 5.
        var expected = new Dictionary<CollapseMode, string>
        {
            { CollapseMode.None, "1: 9 | 2: 5" },
            { CollapseMode.Count, "1: 3 | 2: 1" },
            { CollapseMode.Average, "1: 3 | 2: 5" },
            { CollapseMode.Min, "1: 1 | 2: 5" },
            { CollapseMode.Max, "1: 6 | 2: 5" },
            { CollapseMode.Percentile, "1: 2 | 2: 5" },
        };
        foreach (var mode in expected)
        {
            var table = new DataTable<uint, uint>(Dim(L(100)), Dim(L(1, 10), L(1, 11), L(1, 12), L(1, 13), L(2, 20)));
            float[] values = { 6, float.NaN, 1, 2, 5 };
            for (int y = 0; y < values.Length; y++)
                table[0, y] = values[y];
            table.MergeHeaders();

            // After collapsing, each row keeps only its parent header.
            table.Collapse(false, 999, 1, 0, mode.Key, true, 50);

            Assert.Equal(mode.Value, Rows(table));
        }
    }

    [Fact]
    public void CollapseWithABreakLevelKeepsALinePerBreakItem()
    {
        var table = new DataTable<uint, uint>(Dim(L(100)), Dim(L(1, 5, 10), L(1, 6, 11), L(1, 7, 10)));
        table[0, 0] = 1; table[0, 1] = 2; table[0, 2] = 4;
        table.MergeHeaders();
        table.EmptyClone(); // shares the dimensions, has no cells

        table.Collapse(false, 999, 1, 2, CollapseMode.Max, false);

        // With break level 2, the level-2 items 10 share one line and take the maximum of 1 and 4,
        // which is 4; 11 keeps 2.
        Assert.Equal("1.999.10: 4 | 1.999.11: 2", Rows(table));
    }

    [Fact]
    public void ForceToPutsTheDimensionInTheTemplatesOrder()
    {
        var table = new DataTable<uint, uint>(Dim(L(100)), Dim(L(1, 11), L(3, 30), L(1, 10)));
        table[0, 0] = 11; table[0, 1] = 30; table[0, 2] = 10;

        // The rows follow the template's order, lines missing from the table come out as NaN, and
        // 3.30, which is not in the template, is dropped.
        table.RowDim.ForceTo(Dim(L(1, 10), L(1, 11), L(1, 12), L(2, 20)));

        Assert.Equal("1.10: 10 | 1.11: 11 | 1.12: NaN | 2.20: NaN", Rows(table));
        // A template with three levels, against the table's two, throws ArgumentException.
        Assert.Throws<System.ArgumentException>(() => table.RowDim.ForceTo(Dim(L(1, 10, 100))));
    }

    [Fact]
    public void SwapRowDimensionCarriesTheCellsOver()
    {
        var table = new DataTable<uint, uint>(Dim(L(100)), Dim(L(1, 10), L(1, 12), L(2, 20)));
        table[0, 0] = 10; table[0, 1] = 12; table[0, 2] = 20;

        table.SwapRowDimension(Dim(L(1, 10), L(1, 15), L(2, 20)));

        // the old line 1.12 is added; the new line 1.15 has no cells
        Assert.Equal("1.10: 10 | 1.12: 12 | 1.15: 0 | 2.20: 20", Rows(table));
        table.RowDim.Remove(1);
        // Remove(1) drops the kept 1.12 line, leaving the replacement's three lines.
        Assert.Equal("1.10: 10 | 1.15: 0 | 2.20: 20", Rows(table));

        // an old line with no header, where the replacement has one
        var named = new DataTable<uint, string>(Named("x"), Named(null, "b"));
        named[0, 0] = 1; named[0, 1] = 2;
        named.SwapRowDimension(Named("a", "b"));
        // The old line with a null header comes first, and the replacement's new line a reads 0.
        Assert.Equal(" 1 | a 0 | b 2", string.Join(" | ", Enumerable.Range(0, named.Height).Select(y => named.RowDim[0, y].Item + " " + named[0, y])));
    }

    /// <summary>
    /// Builds a one-level dimension with one item per header, in the order given.
    /// </summary>
    static DataDimension<uint, string> Named(params string[] headers)
    {
        var dim = new DataDimension<uint, string>();
        dim.AxisList.Add(new DataAxis<uint, string>());
        foreach (var header in headers)
            dim.AddItem(new DataAxisItem<string>(header), 0);
        return dim;
    }

    [Fact]
    public void SwapColDimensionMovesTheLineEventsToTheReplacement()
    {
        var table = Table();
        var old = table.ColDim;
        var replacement = old.Clone();

        table.SwapColDimension(replacement);
        // After the swap the table follows the replacement: an insert there adds a NaN column at
        // the front.
        replacement.Insert(0, new List<uint> { 99 });
        old.Remove(0);

        Assert.Same(replacement, table.ColDim);
        // Removing from the old dimension changes only that dimension, which drops from two lines
        // to one; the table's cells are untouched.
        Assert.Equal(1, old.IndexCount);
        Assert.Equal("1.10: NaN 10 11 | 1.11: NaN 20 NaN | 2.20: NaN 30 31", Rows(table));
    }

    [Fact]
    public void ClonesAndSplits()
    {
        var table = Table();
        var dim = table.RowDim.Clone();
        var clone = table.Clone();
        table.RowDim.Remove(0);
        Assert.Equal("1x1 1x1 2x1 / 10x1 11x1 20x1", Spans(dim));
        Assert.Equal("1.11: 20 NaN | 2.20: 30 31", Rows(table));
        // The table clone shows the removal too, while the dimension clone made earlier keeps all
        // three lines.
        Assert.Equal(Rows(table), Rows(clone));

        var empty = table.EmptyClone();
        Assert.Same(table.RowDim, empty.RowDim);
        // An empty clone has no cells, so reading one throws until it is written.
        Assert.Throws<System.Exception>(() => empty[0, 0]);
        empty[0, 0] = 5;
        // Writing into the empty clone leaves the original table's cell at 20.
        Assert.Equal(20, table[0, 0]);

        Assert.Equal(2, dim.GetSplitOnIndex(0));
        Assert.Equal(1, dim.GetSplitOnIndex(1));
        Assert.Equal(2, dim.GetSplitOnIndex(2));

        table.AddRowTotals(999); // the grand total leaves level 1 empty
        var withTotals = table.RowDim.Clone();
        Assert.Equal(Spans(table.RowDim), Spans(withTotals));
        // The cloned dimension keeps the grand total's empty level-1 slot as null.
        Assert.Null(withTotals.AxisList[1].GetByIndex(table.RowDim.IndexCount - 1));

        var broken = new DataTable<uint, uint>(Dim(L(100)), Dim(L(1, 5, 10), L(1, 6, 11), L(2, 7, 10)));
        broken[0, 0] = 1;
        broken.AddRowTotals(999, 2, true, false); // 999.-.10 and 999.-.11
        Assert.Equal(1, broken.RowDim.GetSplitOnIndex(4));
    }
}

/*
 * Builds and prints the uint tables and dimensions the package tests compare. Fill and Dim make a
 * dimension from lines of items, Table makes a small fixed table, and Rows and Spans turn a table
 * or dimension into one string, so two can be compared with a single Assert.Equal.
 */
using System.Collections.Generic;
using System.Text;
using WelleLia.CubeBrowser.Data;

static class TableHelpers
{
    /// <summary>Fills a dimension the way a caller does: one axis per level, one item per level and line.</summary>
    public static T Fill<T>(T dim, params uint[][] lines) where T : DataDimension<uint, uint>
    {
        // The first line sets the number of levels, and each axis gets Item level + 1, so a
        // two-level dimension has axes 1 and 2. With no lines, lines[0] throws.
        for (int level = 0; level < lines[0].Length; level++)
            dim.AxisList.Add(new DataAxis<uint, uint> { Item = (uint)(level + 1) });
        // Items are added line by line, so L(1, 10), L(1, 11) adds 1 to level 0 once per line.
        foreach (var line in lines)
            for (int level = 0; level < line.Length; level++)
                dim.AddItem(new DataAxisItem<uint>(line[level]), level);
        return dim;
    }

    public static DataDimension<uint, uint> Dim(params uint[][] lines)
    {
        return Fill(new DataDimension<uint, uint>(), lines);
    }

    public static uint[] L(params uint[] items) { return items; }

    /// <summary>Each row as "headers: cells", e.g. "1.10: 1 NaN".</summary>
    public static string Rows(DataTable<uint, uint> table)
    {
        var rows = new List<string>();
        // Row headers are joined with dots, level 0 first, then each cell follows after a space;
        // NaN prints as NaN.
        for (int y = 0; y < table.Height; y++)
        {
            var sb = new StringBuilder();
            for (int level = 0; level < table.RowDim.LevelCount; level++)
                sb.Append(level == 0 ? "" : ".").Append(table.RowDim[level, y].Item);
            sb.Append(":");
            for (int x = 0; x < table.Width; x++)
                sb.Append(" ").Append(table[x, y]);
            rows.Add(sb.ToString());
        }
        return string.Join(" | ", rows);
    }

    /// <summary>The items of each axis with their spans, e.g. "1x2 2x1 / 10 11 20".</summary>
    public static string Spans(DataDimension<uint, uint> dim)
    {
        var axes = new List<string>();
        foreach (var axis in dim.AxisList)
        {
            var items = new List<string>();
            // Each item prints as item x SpanAlong, with ^SpanAcross added only when it is not 1.
            foreach (var item in axis)
                items.Add(item.Item + "x" + item.SpanAlong + (item.SpanAcross == 1 ? "" : "^" + item.SpanAcross));
            axes.Add(string.Join(" ", items));
        }
        return string.Join(" / ", axes);
    }

    /// <summary>Rows (1,10) (1,11) (2,20) by columns 100 and 101; cells x + 10 * (y + 1), one NaN.</summary>
    public static DataTable<uint, uint> Table()
    {
        // Cells hold x + 10 * (y + 1), so row 1.11 would hold 20 and 21 before NaN replaces 21.
        var table = new DataTable<uint, uint>(Dim(L(100), L(101)), Dim(L(1, 10), L(1, 11), L(2, 20)));
        for (int x = 0; x < 2; x++)
            for (int y = 0; y < 3; y++)
                table[x, y] = x + 10 * (y + 1);
        table[1, 1] = float.NaN;
        return table;
    }
}

/*
 * Round-trip and layout tests for packages. A package is built, turned into bytes with ToBytes,
 * and read back with CubePackage.FromBytes or a byte-taking constructor, and the two are compared
 * through the string renderings of TableHelpers and the helpers here. Client requests are checked
 * byte for byte against Wire.Bytes layouts. Server answers are hand-built with Wire.Bytes and read
 * into their package types, and patterns are read from an LZMA block. The last test shows
 * FromBytes returning null for one leading byte and throwing on a damaged table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelleLia.CubeBrowser.Data;
using WelleLia.CubeBrowser.Package;
using WelleLia.CubeBrowser.Structure;
using Xunit;
using static TableHelpers;
using static Wire;

public class PackageTests
{
    [Fact]
    public void TableDataPackageComesBackWithItsHeadersSpansAndCells()
    {
        // The request id 42 must come back. The table is the package's own DataTable, filled in
        // place.
        var package = new TableDataPackage(42);
        var table = package.DataTable;
        Fill(table.ColDim, L(100), L(101));
        // Rows have two levels: 1 over 10 and 11, and 2 over 20. After MergeHeaders the 1 spans
        // two rows, which Spans prints as 1x2.
        Fill(table.RowDim, L(1, 10), L(1, 11), L(2, 20));
        // Cell x,y holds x + 10 * (y + 1), so row 1.11 holds 20 and 21 before NaN replaces 21.
        for (int x = 0; x < 2; x++)
            for (int y = 0; y < 3; y++)
                table[x, y] = x + 10 * (y + 1);
        table[1, 1] = float.NaN;
        table.MergeHeaders();
        // The row inserted after merging adds its own 2 header rather than widening the existing
        // one, so level 0 reads back as 1x2 2x1 2x1. None of its cells are set, and they come back
        // as NaN NaN.
        table.RowDim.Insert(3, new List<uint> { 2, 21 });

        var read = (TableDataPackage)CubePackage.FromBytes(package.ToBytes());

        Assert.Equal(42, read.RequestId);
        Assert.Equal("1x2 2x1 2x1 / 10x1 11x1 20x1 21x1", Spans(read.DataTable.RowDim));
        Assert.Equal("100x1 101x1", Spans(read.DataTable.ColDim));
        // Axis items are the level numbers 1 and 2 that Fill gives each axis.
        Assert.Equal(new uint[] { 1, 2 }, read.DataTable.RowDim.AxisList.Select(a => a.Item));
        Assert.Equal("1.10: 10 11 | 1.11: 20 NaN | 2.20: 30 31 | 2.21: NaN NaN", Rows(read.DataTable));
    }

    /// <summary>Each level's header at each position, "-" where a header above spans across.</summary>
    static string Positions(DataDimension<uint, uint> dim)
    {
        // Spans lists only headers, while this shows the index each sits at, so a span that moved
        // would differ here even with the same items.
        return string.Join(" / ", dim.AxisList.Select(a => string.Join(" ", Enumerable.Range(0, a.Length).Select(i => a.GetByIndex(i)?.Item.ToString() ?? "-"))));
    }

    [Fact]
    public void TablesWithTotalsAndCollapsesComeBack()
    {
        // Each build step runs on a fresh copy of the same three-by-three data: once adding row
        // and column totals with 999, once a Collapse. The read table must render like the built
        // one, so no expected strings are spelled out.
        foreach (var build in new Action<DataTable>[] {
            t => { t.AddRowTotals(999); t.AddColTotals(999); },
            t => t.Collapse(false, 999, 0, 2, CollapseMode.Max, false) })
        {
            var package = new TableDataPackage(1);
            var table = package.DataTable;
            Fill(table.ColDim, L(100, 1000), L(100, 1001), L(101, 1000));
            // Three row levels this time, so totals and collapses act on nested headers.
            Fill(table.RowDim, L(1, 5, 10), L(1, 6, 11), L(2, 7, 10));
            for (int x = 0; x < 3; x++)
                for (int y = 0; y < 3; y++)
                    table[x, y] = x + 10 * y;
            table.MergeHeaders();
            build(table);

            var read = ((TableDataPackage)CubePackage.FromBytes(package.ToBytes())).DataTable;

            // Spans and Positions are concatenated, so one assert covers both the spans and where
            // each header sits.
            Assert.Equal(Spans(table.RowDim) + Positions(table.RowDim), Spans(read.RowDim) + Positions(read.RowDim));
            Assert.Equal(Spans(table.ColDim) + Positions(table.ColDim), Spans(read.ColDim) + Positions(read.ColDim));
            Assert.Equal(Rows(table), Rows(read));
        }
    }

    static string Describe(List<PackedSplitField> fields)
    {
        // Prints the field id, a "*" when IncludeAll is set, then the member ids after a colon.
        // For example, "0*: 2:10,20" is field 0 with IncludeAll and no members, followed by field
        // 2 with 10 and 20.
        return string.Join(" ", fields.Select(f => f.Id + (f.IncludeAll ? "*" : "") + ":" + string.Join(",", f.IncludedMembers.Select(m => m.Id))));
    }

    static List<PackedSplitField> Filters()
    {
        // The first filter keeps IncludeAll at its default, which the reads show as set, and holds
        // member 5. The second turns it off and holds 6 and 7.
        var all = new PackedSplitField(50);
        all.IncludedMembers.Add(new PackedMemberField(5));
        var some = new PackedSplitField(51) { IncludeAll = false };
        some.IncludedMembers.Add(new PackedMemberField(6));
        some.IncludedMembers.Add(new PackedMemberField(7));
        return new List<PackedSplitField> { all, some };
    }

    static string Top(TableRequestPackage request)
    {
        // Joins mode, member, index, FullQuery and each value's id/TopCount, so one comparison
        // checks every top-count setting.
        return string.Join(" ", request.TopCountMode, request.TopCountMember, request.TopCountIndex, request.FullQuery, string.Join(",", request.Values.Select(v => v.Id + "/" + v.TopCount)));
    }

    [Fact]
    public void RequestsComeBackFromTheirBytes()
    {
        // Column 100 is repeated. TableRequestPackage reads the columns back as 100,101, and
        // RequestPackage as 100,101,100.
        var columns = Fill(new DataDimension(), L(100), L(101), L(100));
        var rows = Fill(new DataDimension(), L(1, 10), L(2, 20));
        // Setting the first row axis item to 0 makes that axis appear as field 0.
        // TableRequestPackage reads it with IncludeAll and no members, RequestPackage with members
        // 1 and 2 and no IncludeAll.
        rows.AxisList[0].Item = 0;

        var table = new TableRequestPackage(columns, rows, Filters()) { FullQuery = true, UseWhere = true, ExcludeYear = true, KeepOlapSortOrder = true };
        table.Values.Add(new PackedValueField(70));
        var tableRead = new TableRequestPackage(table.ToBytes(), 0);

        Assert.Equal(table.RequestId, tableRead.RequestId);
        Assert.True(tableRead.FullQuery);
        Assert.True(tableRead.UseWhere && tableRead.ExcludeYear && tableRead.KeepOlapSortOrder);
        Assert.Equal("1:100,101", Describe(tableRead.Columns));
        Assert.Equal("0*: 2:10,20", Describe(tableRead.Rows));
        Assert.Equal("50*:5 51:6,7", Describe(tableRead.Filters));
        Assert.Equal(new uint[] { 70 }, tableRead.Values.Select(v => v.Id));

        // The three settings cover a member, an index with FullQuery, and neither. An unset member
        // reads as 0 and an unset index as -1, as the marked read shows.
        var tops = new[]
        {
            new TableRequestPackage { TopCountMode = TopCountMode.TopCount, TopCountMember = 7 },
            new TableRequestPackage { TopCountMode = TopCountMode.BottomCount, TopCountIndex = 3, FullQuery = true },
            new TableRequestPackage { TopCountMode = TopCountMode.BottomCount },
        };
        foreach (var top in tops)
        {
            top.Values.Add(new PackedValueField(400) { TopCount = 5 });
            top.Values.Add(new PackedValueField(401) { TopCount = 6 });
            Assert.Equal(Top(top), Top(new TableRequestPackage(top.ToBytes(), 0)));
        }
        // values marked with 151, as read before
        var marked = new TableRequestPackage(Bytes((byte)102, 9L, (byte)2, (byte)1, (byte)0, (byte)103, (byte)150, 400u, (byte)151, 5, "x"), 0);
        // These hand-built bytes give TopCount mode and a single value, 400, whose TopCount is 5.
        Assert.Equal("TopCount 0 -1 False 400/5", Top(marked));

        // Its reader also takes a RequestType; All is used here.
        var request = new RequestPackage(columns, rows, Filters()) { FullQuery = true, UseTopCount = true };
        request.Values.Add(new PackedField(70));
        var requestRead = new RequestPackage(request.ToBytes(), RequestType.All, 0);

        Assert.Equal(request.RequestId, requestRead.RequestId);
        Assert.True(requestRead.FullQuery && requestRead.UseTopCount);
        Assert.Equal("1:100,101,100", Describe(requestRead.Columns));
        Assert.Equal("0:1,2 2:10,20", Describe(requestRead.Rows));
        // Unlike the table request, this read gives filter 50 without its member 5, while filter
        // 51 keeps 6 and 7.
        Assert.Equal("50*: 51:6,7", Describe(requestRead.Filters));
        Assert.Equal(new uint[] { 70 }, requestRead.Values.Select(v => v.Id));
    }

    [Fact]
    public void ClientRequestsLayOutTheirBytes()
    {
        // Passwords go as the Md5 helper's hex text in UTF-16, not as raw digests.
        var cube = new ReCube { Id = 7, Name = "Cube" };
        // The feedback layout ends with this version string, so the expected bytes follow whatever
        // entry assembly runs the tests.
        var version = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
        // Each layout starts with its type byte. An untyped number is a four-byte int, so single
        // bytes are cast. For the data point, the form without an id starts with 2 and one 0L,
        // while the form with id 9 starts with 1, 9L, 0L; the rest of the two layouts is the same.
        var expected = new Dictionary<CubePackage, byte[]>
        {
            { new ForgotPasswordPackage("a@b.c"), Bytes((byte)58, "a@b.c") },
            { new PasswordChangePackage("old", "new"), Bytes((byte)55, Md5("old"), Md5("new")) },
            { new RegisterKeyPackage("KEY", "ann", "pw"), Bytes((byte)53, "KEY", "ann", Md5("pw")) },
            { new RequestCubePackage(cube), Bytes((byte)96, 0, 2, 7) },
            { new RequestFragmentPackage(5), Bytes((byte)94, 5u, 2) },
            { new RequestLicensePackage(ClientType.RanksWebApp), Bytes((byte)88, (byte)0, (byte)1) },
            { new RequestMoreInfoPackage(new MemberField(9, "m")), Bytes((byte)108, 1, 9u) },
            { new RequestUpdatePackage(), Bytes((byte)91, 0) },
            { new CancelPackage(42), Bytes((byte)105, 42L) },
            { new AcceptLicensePackage(), Bytes((byte)131) },
            { new DisconnectPackage(), Bytes((byte)83) },
            { new FeedbackPackage(FeedbackType.FeatureRequest, "n", "d", "i", "b", "e"), Bytes((byte)65, (byte)2, "n", "d", "i", "b", "e", version) },
            { new DataPointUpdatePackage("s", "c", "a", "d", 2020, 1.5f, 2.5f), Bytes((byte)61, (byte)2, 0L, "s", "c", 0, 0L, "", "a", "d", 2020, 1.5f, 2.5f) },
            { new DataPointUpdatePackage(9, "s", "c", "a", "d", 2020, 1.5f, 2.5f), Bytes((byte)61, (byte)1, 9L, 0L, "s", "c", 0, 0L, "", "a", "d", 2020, 1.5f, 2.5f) },
            { new PingPackage(), Bytes((byte)81) },
            { new PingResponsePackage(), Bytes((byte)82) },
            { new MessagePackage("hi"), Bytes((byte)80, "hi") },
            { new StructureExtensionRequestPackage(), Bytes((byte)112) },
            { new RequestErrorPackage(42), Bytes((byte)109, (byte)0, 42L) },
        };
        foreach (var pair in expected)
            Assert.Equal(pair.Value, pair.Key.ToBytes());
        // Besides the bytes, each of these package types must be public.
        Assert.All(expected.Keys, package => Assert.True(package.GetType().IsPublic));
    }

    [Fact]
    public void ServerAnswersAreReadIntoTheirPackages()
    {
        // The login answer is an int result, a float version and a name. A message carrying only
        // the result int still reads, as the PasswordExpired case shows.
        var login = (LoginResponsePackage)CubePackage.FromBytes(Bytes((byte)51, 1, 2.5f, "Ann"));
        Assert.Equal(AuthenticationResult.Accepted, login.Result);
        Assert.Equal(2.5f, login.Version);
        Assert.Equal("Ann", login.Name);
        Assert.Equal(AuthenticationResult.PasswordExpired, ((LoginResponsePackage)CubePackage.FromBytes(Bytes((byte)51, 4))).Result);

        Assert.Equal(1, ((RegisterKeyResponsePackage)CubePackage.FromBytes(Bytes((byte)54, (byte)1))).Accepted);
        Assert.Equal(PasswordChangeResponseAnswer.PasswordNotSafe, ((PasswordChangeResponsePackage)CubePackage.FromBytes(Bytes((byte)56, 2))).Answer);
        var forgot = (ForgotPasswordResponsePackage)CubePackage.FromBytes(Bytes((byte)57, (byte)1, "ann"));
        Assert.True(forgot.Accepted);
        Assert.Equal("ann", forgot.Username);

        // Read back from its own ToBytes, so the same type writes and reads this layout.
        var point = (DataPointUpdatePackage)CubePackage.FromBytes(new DataPointUpdatePackage(9, "s", "c", "a", "d", 2020, 1.5f, 2.5f).ToBytes());
        Assert.Equal("9 s c a d 2020 1.5 2.5", string.Join(" ", point.Id, point.Source, point.Comment, point.Asset, point.Data, point.Year, point.OldValue, point.NewValue));

        Assert.Equal("hi", ((MessagePackage)CubePackage.FromBytes(Bytes((byte)80, "hi"))).Message);
        // Non-ASCII text round-trips because strings travel as UTF-16 followed by a 3 byte.
        Assert.Equal("\u0393\u03b5\u03b9\u03ac", ((MessagePackage)CubePackage.FromBytes(Bytes((byte)80, "\u0393\u03b5\u03b9\u03ac"))).Message);
        Assert.IsType<PingPackage>(CubePackage.FromBytes(Bytes((byte)81)));
        Assert.IsType<PingResponsePackage>(CubePackage.FromBytes(Bytes((byte)82)));
        Assert.IsType<DisconnectPackage>(CubePackage.FromBytes(Bytes((byte)83)));
        Assert.IsType<ThrowOutPackage>(CubePackage.FromBytes(Bytes((byte)84)));

        // Each component byte is followed by its own fields. A cube has an int id, a name and an
        // enabled byte; a module has an int index and a name; a field license has a state byte and
        // a uint key.
        var license = (LicenseResponsePackage)CubePackage.FromBytes(Bytes((byte)89,
            (byte)EPackageComponent.Cube, 7, "Oil", (byte)1, (byte)EPackageComponent.Cube, 8, "Gas", (byte)0,
            (byte)EPackageComponent.Module, 3, "Maps", (byte)EPackageComponent.FieldLicense, (byte)2, 500u));
        Assert.Equal("7 Oil True, 8 Gas False", string.Join(", ", license.Cubes.Select(c => c.Id + " " + c.Name + " " + c.LicenseEnabled)));
        Assert.Equal("Maps", license.ModuleNames[3]);
        Assert.Equal(2, license.FieldLicenseState[500]);

        var ticks = new DateTime(2026, 12, 1).Ticks;
        // After the leading bytes come major, minor and revision ints, the cube version ticks, the
        // int 5, a lone 3 byte, and the licence and about texts. Three lists follow, each with a
        // count: file name, length and bytes; mandatory names; compressed names.
        var update = (VersionUpdatePackage)CubePackage.FromBytes(Bytes((byte)92, (byte)2, (byte)1, 1, 2, 3, ticks, 5, (byte)3,
            "licence", "about", 1, "a.dll", 2, new byte[] { 1, 2 }, 1, "a.dll", 1, "b.dll"));
        Assert.Equal(VersionValidation.Update, update.ApplicationVersionValidation);
        Assert.Equal(VersionValidation.Valid, update.StructureVersionValidation);
        Assert.Equal(VersionValidation.UpdateRequired, update.LicenseVersionValidation);
        Assert.Equal("1.2.3 5 licence about", update.Major + "." + update.Minor + "." + update.Revision + " " + update.DaysLeftPassExpiration + " " + update.LicenseAgreement + " " + update.AboutText);
        Assert.Equal(ticks, update.CubeVersion.Ticks);
        Assert.Equal(new byte[] { 1, 2 }, update.FilesSync["a.dll"]);
        Assert.Equal(new[] { "a.dll" }, update.MandatoryFilesSync);
        Assert.Equal(new[] { "b.dll" }, update.CompressedFilesSync);

        // An int precedes CellsToCopy and the expiry ticks.
        var index = (StructureIndexPackage)CubePackage.FromBytes(Bytes((byte)97, 1, 50, ticks));
        Assert.Equal(50, index.CellsToCopy);
        Assert.Equal(ticks, index.ExpireDate.Ticks);

        // After request id, progress and data id, and a 105 byte, each cell starts with 160, a
        // member count, the member ids and a float. A progress of -1 with nothing after it gives
        // Error.
        var data = (DataPackage)CubePackage.FromBytes(Bytes((byte)105, 42L, 0.5f, 3u, (byte)105, (byte)160, 2, 1u, 2u, 7.5f, (byte)160, 1, 4u, float.NaN));
        Assert.False(data.Error);
        Assert.Equal("42 0.5 3", data.RequestId + " " + data.Progress + " " + data.Data.Id);
        Assert.Equal("1,2=7.5 4=NaN", string.Join(" ", data.Cells.Select(c => string.Join(",", c.Members.Select(m => m.Id)) + "=" + c.Value)));
        Assert.True(((DataPackage)CubePackage.FromBytes(Bytes((byte)105, 42L, -1f))).Error);

        // After the member id and label count, each entry is a label, a kind int and a value. Kind
        // 1 is read as a float and 0 as a string.
        var info = (MoreInfoPackage)CubePackage.FromBytes(Bytes((byte)107, 5u, 2, "Depth", 1, 3.5f, "Owner", 0, "Ann"));
        Assert.Equal(5u, info.MemberID);
        Assert.Equal(new[] { "Depth", "Owner" }, info.Labels);
        Assert.Equal(new object[] { 3.5f, "Ann" }, info.Values);

        Assert.Equal(42, ((RequestErrorPackage)CubePackage.FromBytes(new RequestErrorPackage(42).ToBytes())).RequestId);
        // These two are built from bytes directly, and their first byte is not part of the value
        // read.
        Assert.Equal("nightly", new BackupInfoPackage(Bytes((byte)1, "nightly")).Description);
        Assert.Equal(new byte[] { 7, 8 }, new StructureExtensionPackage(Bytes((byte)1, (byte)7, (byte)8)).Extensions);
    }

    [Fact]
    public void PatternsAreReadFromTheirLzmaBytes()
    {
        // Each entry starts with 170 or 171, then a key, a display name, six colour bytes
        // (background then text), a font name, and size, style, height and white-space bytes. 170
        // entries go to Patterns and 171 entries to CountryCodePatterns, as Assert.Single
        // confirms.
        var patterns = Lzma(Bytes(
            (byte)170, "Well", "Oil well", (byte)1, (byte)2, (byte)3, (byte)4, (byte)5, (byte)6, "Arial", (byte)10, (byte)1, (byte)20, (byte)2,
            (byte)171, "SE", "Sweden", (byte)7, (byte)8, (byte)9, (byte)10, (byte)11, (byte)12, "Tahoma", (byte)9, (byte)0, (byte)18, (byte)1));

        var package = (StructurePatternPackage)CubePackage.FromBytes(Bytes((byte)111, patterns));

        var well = package.Patterns["Well"];
        Assert.Equal("Oil well 1 2 3 4 5 6 Arial 10 1 20 2", string.Join(" ", well.ShowName, well.RedBack, well.GreenBack, well.BlueBack,
            well.RedText, well.GreenText, well.BlueText, well.FontName, well.FontSize, well.FontStyle, well.Height, well.WhiteSpace));
        var sweden = package.CountryCodePatterns["SE"];
        Assert.Equal("Sweden 7 12 Tahoma 18", string.Join(" ", sweden.ShowName, sweden.RedBack, sweden.BlueText, sweden.FontName, sweden.Height));
        Assert.Single(package.Patterns);

        // GetHash joins the show name and the three background bytes with underscores.
        Assert.Equal("Oil well_1_2_3", well.GetHash());
        var clone = well.Clone();
        // The clone carries every field over. IsMatch also compares font size, so changing it on
        // the clone breaks the match.
        Assert.True(clone.IsMatch(well));
        Assert.Equal(well.FontName + well.WhiteSpace, clone.FontName + clone.WhiteSpace);
        clone.FontSize = 11;
        Assert.False(clone.IsMatch(well));
        Assert.False(sweden.IsMatch(well));
    }

    [Fact]
    public void BrokenBytesAreRefused()
    {
        // A lone 200 byte reads as null rather than throwing.
        Assert.Null(CubePackage.FromBytes(new byte[] { 200 }));

        var package = new TableDataPackage(1);
        Fill(package.DataTable.ColDim, L(100));
        Fill(package.DataTable.RowDim, L(1));
        package.DataTable[0, 0] = 1;
        var bytes = package.ToBytes();
        bytes[10] = 0; // the column dimension's axis marker
        // A damaged table throws a plain Exception whose message names the package.
        var error = Assert.Throws<Exception>(() => CubePackage.FromBytes(bytes));
        Assert.Equal("Corrupt TableDataPackage", error.Message);
    }
}

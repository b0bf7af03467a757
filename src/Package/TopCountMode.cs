namespace WelleLia.CubeBrowser.Package
{
    public enum TopCountMode
    {
        Off,
        TopCount,
        BottomCount
    }
}

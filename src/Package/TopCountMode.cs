/*
 * Chooses between no top/bottom restriction and a top or bottom count.
 */
namespace WelleLia.CubeBrowser.Package
{
    public enum TopCountMode
    {
        None,
        TopCount,
        BottomCount
    }
}

/*
 * Identifies the kind of client; byte-backed, so each value fits in one byte.
 */
namespace WelleLia.CubeBrowser.Structure
{
    public enum ClientType : byte
    {
        DesktopCubeBrowser,
        RanksWebApp,
    }
}

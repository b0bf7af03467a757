/*
 * Load state of a cube field; NotLoaded is the zero default.
 */
namespace WelleLia.CubeBrowser.Structure
{
    public enum CubeFieldLoadStatus
    {
        NotLoaded,  // pending request
        Invalid,    // error
        Valid,
    }
}

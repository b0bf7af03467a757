/*
 * Kinds of request that can be made; All is the zero default.
 */
namespace WelleLia.CubeBrowser.Package
{
    public enum RequestType
    {
        All,
        Geo,
        LocalFile,        
    }
}

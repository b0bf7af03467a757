/*
 * States of a client version check; NotChecked is the zero default.
 */
namespace WelleLia.CubeBrowser.Package
{
    public enum VersionValidation
    {
        NotChecked,
        Valid,
        Update,
        UpdateRequired,
        HaveUpdated
    }

}

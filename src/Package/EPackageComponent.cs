/*
 * Byte-sized component kinds, numbered consecutively upward from 1.
 */
namespace WelleLia.CubeBrowser.Package
{
    public enum EPackageComponent : byte
    {
        Cube = 1,
        Module,
        FieldLicense,
        Axis,
    }
}

/*
 * Byte-sized package type codes with fixed, non-consecutive values.
 */
namespace WelleLia.CubeBrowser.Package
{
    public enum EPackageType : byte
    {
        LicenseRequest = 88,
        Table = 106,
        RequestError = 109,
        StructureExtensionRequest = 112,
    }
}

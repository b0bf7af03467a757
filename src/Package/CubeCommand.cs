/*
 * Byte-sized command codes for packages; CubeServer checks a package's first byte against PING.
 */
namespace WelleLia.CubeBrowser.Package
{
    public enum CubeCommand : byte
    {
        REGISTER_KEY = 53,
        CHANGE_PASSWORD = 55,
        FORGOT_PASSWORD = 58,
        MESSAGE = 80,
        PING = 81,
        PING_RESPONSE = 82,
        VERIFY_VERSION = 90,
        REQUEST_UPDATE = 91,
        REQUEST_DATA = 94,
        REQUEST_CUBE = 96,
        MORE_INFO = 108,
    }
}

/*
 * Plain settable properties with no logic: an id, a name, a flag.
 */
namespace WelleLia.CubeBrowser.Structure
{
    public class ReCube
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool LicenseEnabled { get; set; }
    }
}

/*
 * Abstract cube field that makes each subclass report its own load status through LoadStatus.
 */
namespace WelleLia.CubeBrowser.Structure
{
    public abstract class StructuralField : CubeField
    {
        public abstract CubeFieldLoadStatus LoadStatus { get; }

        public StructuralField(uint id, string name)
            : base(id, name)
        {
        }
    }
}

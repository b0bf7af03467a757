/*
 * Entry in a split field's member list; it holds only an id and a name.
 */
namespace WelleLia.CubeBrowser.Structure
{
    public class MemberField : CubeField
    {
        public MemberField(uint id, string name)
            : base(id, name)
        {
        }
    }
}

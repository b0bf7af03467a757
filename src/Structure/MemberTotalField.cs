/*
 * Member whose id is fixed at 0 and whose name is fixed at "Total".
 */
namespace WelleLia.CubeBrowser.Structure
{
    public class MemberTotalField : MemberField
    {
        public MemberTotalField()
            : base(0, "Total")
        {
        }
    }
}

namespace WelleLia.CubeBrowser.Structure
{
    /// <summary>
    /// Used to show split values as a filterable entities in navigator
    /// </summary>
    public class MemberValueProxyField : MemberField
    {
        public MemberValueProxyField(ValueField field)
            : base(field.Id, field.Name)
        {
        }
    }
}

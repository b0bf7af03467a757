namespace WelleLia.CubeBrowser.Data
{
    public enum ItemCompositionMode
    {
        Sum,
        Average,
        Count
    }
   
    public interface ICompositionalItem
    {
        ItemCompositionMode CompositionMode { get; }
    }
}

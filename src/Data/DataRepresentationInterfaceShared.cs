/*
 * Lets data items report how their values compose, through a composition mode enum.
 */
namespace WelleLia.CubeBrowser.Data
{
    public enum ItemCompositionMode
    {
        Sum,
        Average,
        Count,
        NA
    }
   
    public interface ICompositionalItem
    {
        ItemCompositionMode CompositionMode { get; }
    }
}

namespace WelleLia.CubeBrowser.Data
{
    public class DataDimension : DataDimension<uint, uint>
    {
    }
}

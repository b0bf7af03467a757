using System;

using WelleLia.CubeBrowser.Structure;

namespace WelleLia.CubeBrowser.Data
{
    public class DataTable : DataTable<UInt32, UInt32>
    {
        public DataTable()
        {
        }
    }
}

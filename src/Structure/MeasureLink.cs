/*
 * Pairs a measure id with a split field id. ValueField stores these links keyed by the split field
 * id.
 */
namespace WelleLia.CubeBrowser.Structure
{
    public class MeasureLink
    {
        public uint MeasureId { get; set; }
        public uint SplitFieldId { get; set; }

        public MeasureLink(uint measureId, uint splitFieldId)
        {
            MeasureId = measureId;
            SplitFieldId = splitFieldId;
        }
    }
}

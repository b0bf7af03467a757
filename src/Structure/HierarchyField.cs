using System.Collections.Generic;

namespace WelleLia.CubeBrowser.Structure
{
    public class HierarchyField : StructuralField
    {
        public override CubeFieldLoadStatus LoadStatus
        {
            get
            {
                var loadStatus = CubeFieldLoadStatus.Valid;

                foreach (var e in SubFields)
                    if (e.LoadStatus != CubeFieldLoadStatus.Valid)
                        loadStatus = CubeFieldLoadStatus.Invalid;

                return loadStatus;
            }
        }

        /// <summary>
        /// Get all sub-fields at all levels of the inheritance hierarchy (each level highest to lowest under parent)
        /// </summary>
        public List<StructuralField> SubFields { get; private set; }

        public HierarchyField(uint id, string name)
            : base(id, name)
        {
            SubFields = new List<StructuralField>();
        }
    }
}

using System;
using System.Collections.Generic;

namespace WelleLia.CubeBrowser.Structure
{
    public class CalculatedValueField : ValueField
    {
        public event EventHandler VariablesChanged;

        private List<ValueField> values = new List<ValueField>();

        public List<ValueField> Values
        {
            get { return values; }
            private set { values = value; }
        }

        /// <summary>
        /// If set then this calculated value field would live in a folder of it's own
        /// </summary>
        public int? FolderID { get; set; }

        public CalculatedValueField(uint id, string fullName)
            : base(id, fullName)
        {
        }
    }
}

/*
 * Calculated value field that adds a decimal discount rate, starting at 0.05 and changeable at any
 * time through DiscountRate.
 */
using WelleLia.CubeBrowser.Structure;
using System;
using System.Xml.Serialization;

namespace WelleLia.CubeBrowser.Structure
{
    public class EpvValueField : CalculatedValueField
    {
        private Decimal discountRate = 0.05m;

        public Decimal DiscountRate
        {
            get { return discountRate; }
            set { discountRate = value; }
        }

        public EpvValueField(uint id, string fullName)
            : base(id, fullName)
        {
        }
    }
}

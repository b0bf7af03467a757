/*
 * Calculated value field that carries a list of float points and an adjustable factor, with a
 * caption and a min, max and step range.
 */
using WelleLia.CubeBrowser.Structure;
using System.Collections.Generic;

namespace WelleLia.CubeBrowser.Structure
{
    public class InterpolatedValueField : CalculatedValueField
    {
        /// <summary>
        /// The field initializer and the constructor both set the factor to 80, so a new instance
        /// always starts at 80.
        /// </summary>
        private float interpolatedFactor = 80.0f;

        public string FactorCaption { get; set; }
        public float FactorMax { get; set; }
        public float FactorMin { get; set; }
        public float FactorGranularity { get; set; }

        public List<float> Points { get; private set; }
        
        public float InterpolationFactor
        {
            get { return interpolatedFactor; }
            set { interpolatedFactor = value; }
        }

        public InterpolatedValueField(uint id, string fullName)
            : base(id, fullName)
        {
            Points = new List<float>();
            InterpolationFactor = 80.0f;

            // The defaults give a range of 30 to 200 in steps of 1. The setters do not check that
            // the factor stays inside that range.
            FactorCaption = "Oil price";
            
            FactorMin = 30;
            FactorMax = 200;
            FactorGranularity = 1;
        }
    }
}

/*
 * Holds a progress value that is set at construction and can be changed afterwards. This class
 * adds no serialization or parsing of its own.
 */
using System;

using WelleLia.CubeBrowser.Structure;

namespace WelleLia.CubeBrowser.Package
{
    public class ProgressPackage : CubePackage
    {
        private Int32 progress;

        public Int32 Progress
        {
            get { return progress; }
            set { progress = value; }
        }

        public ProgressPackage( Int32 progress )
        {
            this.progress = progress;
        }
    }
}

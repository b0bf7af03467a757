/*
 * Holds the numeric id and display name that member, split, hierarchy and value fields build on;
 * both stay settable after construction.
 */
using System.Xml.Serialization;

namespace WelleLia.CubeBrowser.Structure
{
    public class CubeField
    {
        public uint Id { get; set; }
        public string Name { get; set; }

        public CubeField(uint id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}

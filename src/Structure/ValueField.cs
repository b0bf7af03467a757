/*
 * Value field that records which split fields it relates to and whether those relations were
 * confirmed. Relations are MeasureLinks keyed by split field id. They are added through AddLink or
 * read from a cached binary file of UInt32 ids. A file load leaves the status Invalid until
 * Validate receives a matching HashCode. IsFieldRelated treats a field with no links as related to
 * every split field.
 */
using WelleLia.CubeBrowser.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace WelleLia.CubeBrowser.Structure
{
    public class ValueField : StructuralField
    {
        private CubeFieldLoadStatus loadStatus;

        /// <summary>
        /// Keyed by SplitFieldId, so a second link for the same split field replaces the first.
        /// </summary>
        private Dictionary<uint, MeasureLink> measureLinks = new Dictionary<uint, MeasureLink>();

        /// <summary>
        /// Static properties, so one value is shared by all instances.
        /// </summary>
        public static ValueField Latitude { get; set; }
        public static ValueField Longitude { get; set; }

        public HashCode HashCode { get; set; }

        public override CubeFieldLoadStatus LoadStatus
        {
            get { return loadStatus; }
        }

        public ValueField(uint id, string name)
            : base(id, name)
        {
        }

        public void AddLink(MeasureLink link)
        {
            measureLinks[link.SplitFieldId] = link;
        }

        /// <summary>
        /// Check for relations
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool IsFieldRelated(SplitField item)
        {
            // An empty link table means no restriction, so every split field counts as related.
            if (measureLinks.Count == 0)
                return true;

            if (measureLinks.ContainsKey(item.Id))
                return true;

            return false;
        }

        /// <summary>
        /// Reads Cache\value_&lt;cubeId&gt;_&lt;Id&gt;.bin. Each 4-byte id in it becomes a link
        /// from this field to that split field. Links already present are not cleared first.
        /// </summary>
        public void LoadFromFile(int cubeId)
        {
            try
            {
                if (!Directory.Exists(WelleLia.FileControl.FilePath.UserData + "Cache"))
                    Directory.CreateDirectory(WelleLia.FileControl.FilePath.UserData + "Cache");

                var data = File.ReadAllBytes(WelleLia.FileControl.FilePath.UserData + @"Cache\value_" + cubeId + "_" + this.Id + ".bin");
                HashCode = new HashCode(data);

                var reader = new BinaryReader(new MemoryStream(data));

                while (reader.BaseStream.Length > reader.BaseStream.Position)
                {
                    var id = reader.ReadUInt32();

                    this.AddLink(new MeasureLink(this.Id, id));
                }

                reader.Close();

                loadStatus = CubeFieldLoadStatus.Invalid;
            }
            catch (Exception err)
            {
                // Clearing the hash after a failed read means Validate cannot mark this field
                // Valid until a later load succeeds.
                HashCode = null;
                // do nothing
            }
        }

        /// <summary>
        /// Like SplitField.Validate, this only ever raises the status to Valid and never lowers it.
        /// </summary>
        public void Validate(HashCode hashCode)
        {
            if (HashCode != null && HashCode.Equals(hashCode))
                loadStatus = CubeFieldLoadStatus.Valid;
        }
    }
}

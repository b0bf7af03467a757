/*
 * Holds the member list of one split field and tracks whether that list can be relied on. Members
 * come from one of two sources. A binary file in the user cache folder leaves the status Invalid
 * until Validate receives a matching HashCode. A StructureFragmentPackage marks the status Valid
 * at once. Both sources use the same record format: a UInt32 id, then a BinaryReader
 * length-prefixed string, repeated to the end of the data.
 */
using WelleLia.CubeBrowser.Helpers;
using WelleLia.CubeBrowser.Package;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using WelleLia.CubeBrowser.Security;

namespace WelleLia.CubeBrowser.Structure
{
    public class SplitField : StructuralField
    {
        private CubeFieldLoadStatus loadStatus;

        public List<MemberField> Members { get; private set; }

        public override CubeFieldLoadStatus LoadStatus
        {
            get { return loadStatus; }
        }

        public HashCode HashCode { get; set; }

        public SplitField(uint id, string name)
            : base(id, name)
        {
            Members = new List<MemberField>();
        }

        /// <summary>
        /// Reads Cache\level_&lt;cubeId&gt;_&lt;Id&gt;.bin under the user data path. For example,
        /// cube 3 and field 7 give level_3_7.bin. The cache folder is created first if it is
        /// missing.
        /// </summary>
        public void LoadFromFile(int cubeId)
        {
            // Any exception is swallowed. Members may then hold a partial list, HashCode may hold
            // an earlier value, and loadStatus stays as it was.
            try
            {
                if(!Directory.Exists(WelleLia.FileControl.FilePath.UserData + "Cache"))
                    Directory.CreateDirectory(WelleLia.FileControl.FilePath.UserData + "Cache");

                var data = FileExtensions.ReadAllBytes(WelleLia.FileControl.FilePath.UserData + @"Cache\level_" + cubeId + "_" + this.Id + ".bin");

                // The hash of the raw bytes is kept so that Validate can compare it later with a
                // hash from another source.
                HashCode = new HashCode(data);
                Members.Clear();

                var reader = new BinaryReader(new MemoryStream(data));

                // Reads records until the stream is used up. A truncated last record makes
                // ReadUInt32 or ReadString throw, and the catch below absorbs that.
                while (reader.BaseStream.Length > reader.BaseStream.Position)
                {
                    var id = reader.ReadUInt32();
                    var name = reader.ReadString();

                    var mf = new MemberField(id, name);

                    Members.Add(mf);
                }

                reader.Close();

                // Members read from the file count as unconfirmed until Validate sees an equal
                // hash.
                loadStatus = CubeFieldLoadStatus.Invalid;
            }
            catch (Exception err)
            {
                // do nothing
            }
        }
        /// <summary>
        /// Replaces the member list from the package bytes. There is no catch here, so malformed
        /// data throws to the caller after some members may already have been added.
        /// </summary>
        public void LoadFromPackage(StructureFragmentPackage p)
        {
            StringBuilder sb = new StringBuilder();

            Members.Clear();

            var reader = new BinaryReader(new MemoryStream(p.ToBytes()));

            while (reader.BaseStream.Length > reader.BaseStream.Position)
            {
                var id = reader.ReadUInt32();
                var name = reader.ReadString();

                sb.AppendLine(id + ":" + name);

                var mf = new MemberField(id, name);

                Members.Add(mf);
            }

            loadStatus = CubeFieldLoadStatus.Valid;

            reader.Close();
        }

        /// <summary>
        /// Can only raise the status to Valid. A null HashCode, or a hash that Equals does not
        /// match, leaves the status unchanged.
        /// </summary>
        public void Validate(HashCode hashCode)
        {
            if (HashCode != null && HashCode.Equals(hashCode))
                loadStatus = CubeFieldLoadStatus.Valid;
        }
    }
}

/*
 * Parses the server's version reply. A fixed head holds the application and structure validation
 * bytes and the major, minor and revision ints. An optional tail adds the cube version, the days
 * left before password expiry, the license validation, the license and about texts, and three
 * file-sync lists.
 */
using System;
using System.Collections.Generic;

using WelleLia.CubeBrowser.Structure;

namespace WelleLia.CubeBrowser.Package
{
    public class VersionUpdatePackage : CubePackage
    {
        private VersionValidation applicationVersionValidation;
        private VersionValidation structureVersionValidation;
        private Int32 major;
        private Int32 minor;
        private Int32 revision;

        public Int32 Major
        {
            get { return major; }
            set { major = value; }
        }

        public Int32 Minor
        {
            get { return minor; }
            set { minor = value; }
        }

        public Int32 Revision
        {
            get { return revision; }
            set { revision = value; }
        }

        public DateTime CubeVersion { get; set; }

        public VersionValidation ApplicationVersionValidation
        {
            get { return applicationVersionValidation; }
            set { applicationVersionValidation = value; }
        }

        public VersionValidation StructureVersionValidation
        {
            get { return structureVersionValidation; }
            set { structureVersionValidation = value; }
        }

        public VersionValidation LicenseVersionValidation { get; set; }

        public VersionValidation CubeVersionValidation { get; set; }

        public String LicenseAgreement { get; set; }
        public String AboutText { get; set; }
        public Int32 DaysLeftPassExpiration { get; set; }

        public Dictionary<String, Byte[]> FilesSync { get; set; }
        public List<String> MandatoryFilesSync { get; set; }
        public List<String> CompressedFilesSync { get; set; }


        public VersionUpdatePackage(byte[] input)
        {
            var bytes = new ByteReader(input);
            bytes.ReadByte();
            // Validation values are single bytes cast to VersionValidation without range checks.
            applicationVersionValidation = (VersionValidation)bytes.ReadByte();
            structureVersionValidation = (VersionValidation)bytes.ReadByte();
            major = bytes.ReadInt();
            minor = bytes.ReadInt();
            revision = bytes.ReadInt();
            // Everything from here on is optional. Any exception stops the parse silently, and
            // properties not yet reached keep their defaults, which is null for the collections.
            // Example: input ending inside the FilesSync entries leaves FilesSync with the entries
            // read so far, and MandatoryFilesSync and CompressedFilesSync stay null.
            try
            {
                // CubeVersion is stored as DateTime ticks.
                CubeVersion = new DateTime(bytes.ReadLong());
                this.DaysLeftPassExpiration = bytes.ReadInt();
                this.LicenseVersionValidation = (VersionValidation)bytes.ReadByte();

                LicenseAgreement = bytes.ReadString();
                AboutText = bytes.ReadString();

                FilesSync = new Dictionary<string, byte[]>();
                Int32 count = bytes.ReadInt();
                // Each file entry is a name, a byte length and that many bytes. A repeated name
                // makes Add throw, which ends the parse here.
                for (Int32 i = 0; i < count; i++)
                {
                    String fileName = bytes.ReadString();
                    Int32 length = bytes.ReadInt();
                    Byte[] fileData = bytes.ReadBytes(length);
                    FilesSync.Add(fileName, fileData);
                }
                MandatoryFilesSync = new List<String>();
                // The mandatory and compressed lists are each a count followed by that many names.
                count = bytes.ReadInt();
                for (Int32 i = 0; i < count; i++)
                {
                    String fileName = bytes.ReadString();
                    MandatoryFilesSync.Add(fileName);
                }
                CompressedFilesSync = new List<String>();
                count = bytes.ReadInt();
                for (Int32 i = 0; i < count; i++)
                {
                    String fileName = bytes.ReadString();
                    CompressedFilesSync.Add(fileName);
                }
            }
            catch
            {}
        }
    }
}

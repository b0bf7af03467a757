using System;

namespace WelleLia.CubeBrowser.Package
{
    /// <summary>
    /// Contains the description for a backup
    /// </summary>
    public class BackupInfoPackage : CubePackage
    {
        public String Description
        {
            get;
            set;
        }

        public BackupInfoPackage(byte[] input)
        {
            var reader = new ByteReader(input);
            reader.ReadByte(); // Package type
            Description = reader.ReadString();
        }
    }
}

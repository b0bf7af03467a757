/*
 * Decodes a license response buffer into three collections: cube entries, module names keyed by
 * id, and field license states keyed by unsigned id. The byte constructor chains to the
 * parameterless one, so the collections exist before any section is read. The sections are read in
 * a fixed order, and each loop repeats while the next byte is that section's component tag.
 */
using System;
using System.Collections.Generic;
using WelleLia.CubeBrowser.Structure;

namespace WelleLia.CubeBrowser.Package
{
    public class LicenseResponsePackage : CubePackage
    {
        public List<ReCube> Cubes { get; private set; }
        public Dictionary<Int32, String> ModuleNames { get; private set; }
        public Dictionary<UInt32, Byte> FieldLicenseState { get; private set; }

        public LicenseResponsePackage()
        {
            Cubes = new List<ReCube>();
            ModuleNames = new Dictionary<int, string>();
            FieldLicenseState = new Dictionary<uint, Byte>();
        }

        public LicenseResponsePackage(Byte[] input)
            : this()
        {
            var reader = new ByteReader(input);
            reader.ReadByte(); // Skip package type
            
            // Get cube structures
            while (reader.PeekByte() == (Byte)EPackageComponent.Cube)
            {
                reader.ReadByte();
                var cube = new ReCube();
                cube.Id = reader.ReadInt();
                cube.Name = reader.ReadString();
                cube.LicenseEnabled = reader.ReadByte() == 1;
                Cubes.Add(cube);
            }

            // Get module names
            while (reader.PeekByte() == (Byte)EPackageComponent.Module)
            {
                reader.ReadByte();
                var moduleId = reader.ReadInt();
                var moduleName = reader.ReadString();
                // A repeated module id keeps the first name read, because later duplicates are
                // skipped.
                if (!this.ModuleNames.ContainsKey(moduleId)) this.ModuleNames.Add(moduleId, moduleName);
            }
            
            // Get field license states
            while ( reader.PeekByte() == (Byte)EPackageComponent.FieldLicense )
            {
				reader.ReadByte ();
				Byte licenseState = reader.ReadByte ();
				UInt32 uId = reader.ReadUInt ();
				
				// The indexer assignment lets a later entry for the same id replace the earlier
				// state instead of throwing.
				this.FieldLicenseState[uId] = licenseState;
            }
        }
    }
}

/*
 * Builds a version check request from two 32-byte fingerprints computed once in the constructor:
 * the application version from vs.bin and a SHA-256 digest of the cube's structure file. ToBytes
 * writes the VERIFY_VERSION command byte, then 11 for a development build or 12 otherwise, the 64
 * fingerprint bytes, and finally the cube id.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

using WelleLia.CubeBrowser.Security;
using WelleLia.CubeBrowser.Structure;

using WelleLia.FileControl;
using System.IO;

namespace WelleLia.CubeBrowser.Package
{
    public class VersionVerifyPackage : CubePackage
    {
        private ReCube cubeAccess;
        private Boolean developmentVersion;

        private Byte[] toSend;

        public VersionVerifyPackage(ReCube cubeAccess, Boolean dev)
        {
            this.cubeAccess = cubeAccess;
            this.developmentVersion = dev;

            var versionApp = computeApplicationVersion();
            var versionStructure = computeStructureVersion();

            // Bytes 0 to 31 hold the application version and bytes 32 to 63 the structure digest.
            // File changes after construction are not picked up.
            toSend = new byte[64];
            versionApp.CopyTo(toSend, 0);
            versionStructure.CopyTo(toSend, 32);
        }
        public VersionVerifyPackage( ReCube reCube ) : this( reCube, false ) { }

        private byte[] computeStructureVersion()
        {
            // Without cs_<id>.bin in the Resources folder, the digest is taken over a single zero
            // byte.
            var bytes = new Byte[1];
            if (File.Exists(FilePath.ProgramFolder + @"\Resources\cs_" + cubeAccess.Id + ".bin"))
            {
                bytes = File.ReadAllBytes(FilePath.ProgramFolder + @"\Resources\cs_" + cubeAccess.Id + ".bin");
            }

            var hashHasher = SHA256.Create();
            return hashHasher.ComputeHash(bytes);
        }

        private byte[] computeApplicationVersion()
        {
            byte[] bytes;
            if (File.Exists(FilePath.ProgramFolder + @"\vs.bin"))
            {
                bytes = File.ReadAllBytes(FilePath.ProgramFolder + @"\vs.bin");
            }
            else
            {
                bytes = new byte[32];
            }

            // vs.bin is used as it is only when it is exactly 32 bytes long. A missing file or any
            // other length yields 32 zero bytes.
            if (bytes.Length == 32)
                return bytes;

            return new byte[32];
        }

        override public Byte[] ToBytes()
        {
            var bw = new ByteWriter();
            bw.writeByte((Byte)CubeCommand.VERIFY_VERSION);

            if (developmentVersion)
                bw.writeInt(11);
            else
                bw.writeInt(12);
            for (int i = 0; i < 64; i++)
            {
                bw.writeByte(toSend[i]);
            }

            bw.writeInt(cubeAccess.Id);
            return bw.GetBytes();
        }
    }
}

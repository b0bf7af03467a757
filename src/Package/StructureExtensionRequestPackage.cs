/*
 * Serializes a structure extension request as a single type byte, with no security-level byte and
 * no payload.
 */
namespace WelleLia.CubeBrowser.Package
{
    public class StructureExtensionRequestPackage : CubePackage
    {
        public override byte[] ToBytes()
        {
            return new byte[1]{(byte)EPackageType.StructureExtensionRequest};
        }

		public StructureExtensionRequestPackage ()
		{
		}
    }
}

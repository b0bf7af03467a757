using Xunit;
using WelleLia.CubeBrowser.Package;
public class Smoke { [Fact] public void Ping() { Assert.IsType<PingPackage>(CubePackage.FromBytes(new PingPackage().ToBytes())); } }

using System;
using System.Threading.Tasks;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.License;
using GalsaZa.Stubs.LicenseServer;
using Xunit;

namespace GalsaZa.Tests.Core
{
    /// <summary>
    /// The licence check runs against the refusing licence server stand-in on this machine.
    /// </summary>
    [Collection(nameof(RefusingLicenseServer))]
    public class LicenseTests : IDisposable
    {
        private readonly RefusingLicenseServer server = new RefusingLicenseServer();

        public LicenseTests() => Environment.SetEnvironmentVariable(Strings.ServerVariable, server.Url);

        public void Dispose() => server.Dispose();

        [Fact]
        public async Task EmptyPathIsRefusedBeforeTheLicence()
        {
            await Assert.ThrowsAsync<ArgumentNullException>(() => new TestEngine(path: "").ValidateSettingsAsync());
        }

        [Fact]
        public async Task LicenceIdIsRefusedByTheLicenceServer()
        {
            TestEngine engine = new TestEngine(Guid.NewGuid().ToString(), "licence.example.test");
            InvalidLicenseException refused = await Assert.ThrowsAsync<InvalidLicenseException>(() => engine.ValidateSettingsAsync());
            Assert.Equal(RefusingLicenseServer.RefusalMessage, refused.Message);
            Assert.False(engine.DomainHasLicense);
        }

        [Fact]
        public async Task NoLicenceIsRefusedByTheDomainServer()
        {
            TestEngine engine = new TestEngine(null, "domain.example.test");
            InvalidDomainLicenseException refused = await Assert.ThrowsAsync<InvalidDomainLicenseException>(() => engine.ValidateSettingsAsync());
            Assert.Equal(RefusingLicenseServer.RefusalMessage, refused.Message);
        }

        [Fact]
        public async Task MalformedLicenceIsRefusedOffline()
        {
            TestEngine engine = new TestEngine("not a licence", "offline.example.test");
            InvalidLicenseException refused = await Assert.ThrowsAsync<InvalidLicenseException>(() => engine.ValidateSettingsAsync());
            Assert.Contains("not a licence", refused.Message);
        }
    }
}

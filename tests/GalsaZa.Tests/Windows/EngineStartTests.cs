using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using App.Interop;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.License;
using GalsaZa.Stubs.LicenseServer;
using VirtualDrive;
using Xunit;

namespace GalsaZa.Tests.Windows
{
    [Collection(nameof(RefusingLicenseServer))]
    public class EngineStartTests : VirtualDriveTest
    {
        [Fact]
        public async Task TheStartIsRefusedByTheLicenceCheckAndLeavesTheEngineStopped()
        {
            using RefusingLicenseServer server = new RefusingLicenseServer();
            Environment.SetEnvironmentVariable(Strings.ServerVariable, server.Url);
            using VirtualEngine engine = new VirtualEngine(null, "start.example.test", UserRoot, RemoteRoot);

            InvalidDomainLicenseException refused = await Assert.ThrowsAsync<InvalidDomainLicenseException>(() => engine.StartAsync());
            Assert.Equal(RefusingLicenseServer.RefusalMessage, refused.Message);
            Assert.Equal(EngineState.Stopped, engine.State);
            // Nothing was registered with the operating system: opening the folder lists nothing.
            File.WriteAllText(Path.Combine(RemoteRoot, "a.txt"), "a");
            Assert.Empty(await CloudFilesHost.OpenFolderAsync(UserRoot));
        }

        [Fact]
        public async Task StartsAndStopsItsPartsAndRefusesASecondStart()
        {
            List<string> moves = new List<string>();
            Engine.StateChanged += (sender, e) => moves.Add(e.OldState + ">" + e.NewState);

            await Engine.StartEngineAsync();
            Assert.Equal(SynchronizationState.Idle, Engine.SyncService.SyncState);
            Assert.Equal(RemoteRoot, Encoding.UTF8.GetString(Engine.Placeholders.GetRootItem().GetRemoteStorageItemId()));
            // The store is kept out of the sync root.
            Assert.False(Engine.FileSystemAccessor.CacheFolder.StartsWith(UserRoot));
            Assert.Empty(Directory.GetFileSystemEntries(UserRoot));
            await Assert.ThrowsAsync<InvalidOperationException>(() => Engine.StartEngineAsync());

            await Engine.StopAsync();
            Assert.Equal(SynchronizationState.Stopped, Engine.SyncService.SyncState);
            // Disconnected from the operating system, the engine lists nothing.
            File.WriteAllText(Path.Combine(RemoteRoot, "a.txt"), "a");
            Assert.Empty(await CloudFilesHost.OpenFolderAsync(UserRoot));
            await Assert.ThrowsAsync<InvalidOperationException>(() => Engine.StopAsync());
            Assert.Equal(new[] { "Stopped>Starting", "Starting>Running", "Running>Stopping", "Stopping>Stopped" }, moves);
        }

        [Fact]
        public async Task AFailedStartLeavesTheEngineStoppedAndItCanStartAgain()
        {
            Directory.Delete(UserRoot);
            await Assert.ThrowsAnyAsync<Exception>(() => Engine.StartEngineAsync());
            Assert.Equal(EngineState.Stopped, Engine.State);

            Directory.CreateDirectory(UserRoot);
            await Engine.StartEngineAsync();
            Assert.Equal(EngineState.Running, Engine.State);
        }
    }
}

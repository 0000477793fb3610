using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using App.Interop;
using GalsaZa.FileSystem;
using Xunit;

namespace GalsaZa.Tests.Windows
{
    public class EngineStartTests : VirtualDriveTest
    {
        [Fact]
        public async Task StartsAndStopsItsPartsAndRefusesASecondStart()
        {
            List<string> moves = new List<string>();
            Engine.StateChanged += (sender, e) => moves.Add(e.OldState + ">" + e.NewState);

            await Engine.StartAsync();
            Assert.Equal(SynchronizationState.Idle, Engine.SyncService.SyncState);
            Assert.Equal(RemoteRoot, Encoding.UTF8.GetString(Engine.Placeholders.GetRootItem().GetRemoteStorageItemId()));
            // The store is kept out of the sync root.
            Assert.False(Engine.FileSystemAccessor.CacheFolder.StartsWith(UserRoot));
            Assert.Empty(Directory.GetFileSystemEntries(UserRoot));
            await Assert.ThrowsAsync<InvalidOperationException>(() => Engine.StartAsync());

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
            await Assert.ThrowsAnyAsync<Exception>(() => Engine.StartAsync());
            Assert.Equal(EngineState.Stopped, Engine.State);

            Directory.CreateDirectory(UserRoot);
            await Engine.StartAsync();
            Assert.Equal(EngineState.Running, Engine.State);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using App.Interop;
using App.Reflection;
using App.Sync;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;
using Localization;
using VirtualDrive;
using Xunit;

namespace GalsaZa.Tests.Windows
{
    /// <summary>Locks, pinning and hydration, filters, error status, metadata, verbs and the sync service, through the example's engine.</summary>
    public class LockHydrateTests : VirtualDriveTest
    {
        private const string Content = "remote bytes";

        /// <summary>Starts the engine with one remote file and opens the root, so the file is a placeholder without content.</summary>
        private async Task<string> StartWithFileAsync(string name = "a.txt")
        {
            File.WriteAllText(Path.Combine(RemoteRoot, name), Content);
            await StartListedAsync();
            return Local(name);
        }

        private ClientNotificationHandler Handler(string path) => Engine.GetClientNotificationHandler(path, Engine.Logger);

        private Task<LockMode> RemoteLockAsync(string name) => new VirtualFile(Path.Combine(RemoteRoot, name)).GetLockModeAsync(null);

        private static bool IsOffline(string path) => WindowsFileSystemItem.TryGetAttributes(path, out FileAttributes? attributes) && attributes.Value.HasFlag(FileAttributes.Offline);

        [Fact]
        public async Task LockAndUnlockReachTheRemoteItemAndALockedItemReportsLocked()
        {
            string path = await StartWithFileAsync();

            Assert.True((await Engine.ClientNotifications(path).LockAsync(LockMode.Manual, default)).IsSuccess);
            Assert.Equal(LockMode.Manual, await RemoteLockAsync("a.txt"));
            // Neither the automatic lock nor the automatic unlock touch a manual lock.
            Engine.AutoLock = true;
            Assert.Equal(OperationStatus.Locked, (await Handler(path).AutoLockAsync(FileSystemItemType.File, false, new WindowsOperationContextBase(null, null), default)).Status);
            Assert.Equal(OperationStatus.Locked, (await Handler(path).AutoUnlockAsync(FileSystemItemType.File, new WindowsOperationContextBase(null, null), default)).Status);

            Assert.True((await Engine.ClientNotifications(path).UnlockItemAsync(false, default)).IsSuccess);
            Assert.Equal(LockMode.None, await RemoteLockAsync("a.txt"));
            // Without force, a file with local changes not sent yet stays locked.
            await Engine.ClientNotifications(path).LockAsync(LockMode.Manual, default);
            File.AppendAllText(path, " changed");
            Assert.True((await Engine.ClientNotifications(path).UnlockItemAsync(false, default)).IsSuccess);
            Assert.Equal(LockMode.Manual, await RemoteLockAsync("a.txt"));
            Assert.Equal(OperationStatus.NtStatusFileDeleted, (await Engine.ClientNotifications(path + ".gone").LockAsync(LockMode.Manual, default)).Status);
        }

        [Fact]
        public async Task WithAutoLockAFileOpenedForEditingIsLockedUntilTheLastHandleIsClosed()
        {
            File.WriteAllText(Path.Combine(RemoteRoot, "viewed.pdf"), Content);
            string path = await StartWithFileAsync();
            string viewed = Path.Combine(UserRoot, "viewed.pdf");
            Engine.AutoLock = true;
            Engine.Filters.Add(new AutoLockFilter());
            List<ItemsChangeAfterEventArgs> unlocks = new List<ItemsChangeAfterEventArgs>();
            Engine.ItemsChanged += (sender, e) => { if (e.OperationType == OperationType.Unlock) unlocks.Add(e); };

            FileStream first = await CloudFilesHost.OpenFileAsync(path, "/opt/editor/editor.exe");
            FileStream second = await CloudFilesHost.OpenFileAsync(path, "/opt/editor/editor.exe");
            Assert.Equal(LockMode.Auto, await RemoteLockAsync("a.txt"));
            // Opening a file holds its content: the placeholder was hydrated first.
            Assert.Equal(Content, new StreamReader(first).ReadToEnd());
            first.Dispose();
            await Engine.SyncService.ProcessAsync();
            Assert.Equal(LockMode.Auto, await RemoteLockAsync("a.txt"));

            second.Dispose();
            await Engine.SyncService.ProcessAsync();
            Assert.Equal(LockMode.None, await RemoteLockAsync("a.txt"));
            Assert.Equal(Path.Combine(RemoteRoot, "a.txt"), Encoding.UTF8.GetString(Assert.Single(unlocks).OperationContext.RemoteStorageItemId));

            // A viewer in the auto-lock filter's ignore list does not lock.
            using (await CloudFilesHost.OpenFileAsync(viewed, "/opt/viewer/SumatraPDF.exe"))
            {
                Assert.Equal(LockMode.None, await RemoteLockAsync("viewed.pdf"));
            }
        }

        [Fact]
        public async Task PinnedFilesAreHydratedFromTheRemoteStorageAndUnpinnedOnesDehydrated()
        {
            string path = await StartWithFileAsync();
            Assert.True(IsOffline(path));
            Assert.Equal<(long, long, long, long)>((0, 0, 0, 0), await Handler(path).HydrateOrDehydrateAsync(default));

            CloudFilesHost.SetPinState(path, true);
            Assert.Equal<(long, long, long, long)>((1, 0, 1, 0), await Handler(path).HydrateOrDehydrateAsync(default));
            Assert.Equal(Content, File.ReadAllText(path));
            Assert.False(IsOffline(path));

            CloudFilesHost.SetPinState(path, false);
            await Engine.SyncService.Hydration.ProcessAsync(default);
            Assert.True(IsOffline(path));
            Assert.Equal(new byte[Content.Length], File.ReadAllBytes(path));

            CloudFilesHost.SetPinState(path, true);
            await Engine.SyncService.Hydration.ProcessAsync(default);
            Assert.Equal(Content, File.ReadAllText(path));
            // A file whose remote content is gone cannot be hydrated and stays without content.
            CloudFilesHost.SetPinState(path, false);
            await Engine.SyncService.Hydration.ProcessAsync(default);
            File.Delete(Path.Combine(RemoteRoot, "a.txt"));
            CloudFilesHost.SetPinState(path, true);
            Assert.Equal<(long, long, long, long)>((1, 0, 0, 0), await Handler(path).HydrateOrDehydrateAsync(default));
            Assert.True(IsOffline(path));
        }

        [Fact]
        public async Task FiltersTheAppSetKeepItemsFromBeingCreatedAndOperationsFromRunning()
        {
            foreach (string name in new[] { "model.rvt", StringTable.DecodedText232() + "plan", "part" + StringTable.DecodedText239() + ".ipt", "book.indd" })
            {
                File.WriteAllText(Path.Combine(RemoteRoot, name), "x");
            }
            Engine.Filters.AddRange(new IFileSystemFilter[] { new ErrorStatusFilter(), new AutoLockFilter(), new AutoCadFilter(), new AdobeInDesignFilter(), new AutodeskInventorFilter(), new AutodeskRevitFilter() });
            string book = await StartWithFileAsync("book.indd");

            Assert.Equal(new[] { "book.indd" }, Directory.GetFileSystemEntries(UserRoot).Select(Path.GetFileName));
            Assert.True((await Engine.ClientNotifications(book).LockAsync(LockMode.Manual, default)).IsSuccess);
            File.WriteAllText(Path.Combine(UserRoot, StringTable.DecodedText270() + "book." + StringTable.DecodedText225()), "");
            OperationResult unlock = await Engine.ClientNotifications(book).UnlockItemAsync(true, default);
            Assert.Equal(OperationStatus.Filtered, unlock.Status);
            Assert.IsType<AdobeInDesignFilter>(unlock.FilteredBy);
            Assert.Equal(LockMode.Manual, await RemoteLockAsync("book.indd"));

            // A new local file a filter skips is not uploaded; the others are.
            File.WriteAllText(Path.Combine(UserRoot, "draft.rvt"), "x");
            File.WriteAllText(Path.Combine(UserRoot, "notes.txt"), "x");
            for (int i = 0; i < 100 && !File.Exists(Path.Combine(RemoteRoot, "notes.txt")); i++) await Task.Delay(50);
            await Task.Delay(200);
            Assert.True(File.Exists(Path.Combine(RemoteRoot, "notes.txt")));
            Assert.False(File.Exists(Path.Combine(RemoteRoot, "draft.rvt")));
        }

        [Fact]
        public async Task ErrorStatusIsKeptOnThePlaceholderAndItsContentIsNotReadWhileFiltered()
        {
            string path = await StartWithFileAsync();
            Engine.Filters.Add(new ErrorStatusFilter());
            PlaceholderItem item = Engine.Placeholders.GetItem(path);
            Assert.False(item.GetErrorStatus());

            PlaceholderItem.SetErrorStatus(path, true);
            Assert.True(PlaceholderItem.GetErrorStatus(path));
            Assert.Equal(new byte[Content.Length], await CloudFilesHost.ReadFileAsync(path));
            Assert.True(IsOffline(path));

            item.SetConflictStatus(false);
            Assert.True(item.TryGetErrorStatus(out bool status) && !status);
            Assert.Equal(Content, Encoding.UTF8.GetString(await CloudFilesHost.ReadFileAsync(path)));
            Assert.Throws<FileNotFoundException>(() => PlaceholderItem.SetErrorStatus(path + ".gone", true));
        }

        [Fact]
        public async Task MetadataComesFromTheRemoteItemAndAVerbOpensTheHydratedItemThroughTheShell()
        {
            string path = await StartWithFileAsync();

            InSyncResultContext context = new InSyncResultContext();
            IMetadata metadata = await Engine.ClientNotifications(path).GetMetadataAsync(context, default);
            Assert.True(context.Result.IsSuccess);
            Assert.Equal("a.txt", metadata.Name);
            Assert.Equal(Content.Length, ((IFileMetadata)metadata).Length);
            Assert.Equal(Path.Combine(RemoteRoot, "a.txt"), Encoding.UTF8.GetString(metadata.RemoteStorageItemId));
            Assert.Null(await Engine.ClientNotifications(path + ".gone").GetMetadataAsync(context, default));
            Assert.Equal(OperationStatus.NtStatusFileDeleted, context.Result.Status);

            Assert.True(Engine.ClientNotifications(path).ExecVerb(Verb.Edit));
            ShellExecuteInfo executed = ShellExecute.Executed.Last(info => info.lpFile == path);
            Assert.Equal(StringTable.DecodedText492(), executed.lpVerb);
            Assert.Equal(Content, File.ReadAllText(path));
        }

        [Fact]
        public async Task SyncServiceRunsOnItsIntervalReportsItsStatesAndStops()
        {
            await Engine.StartEngineAsync(false);
            SyncService service = Engine.SyncService;
            List<string> before = new List<string>();
            List<string> after = new List<string>();
            OperationResult nested = null;
            SemaphoreSlim secondRun = new SemaphoreSlim(0);
            service.BeforeStateChanged += (sender, e) => before.Add(e.OldState + ">" + e.NewState + ":" + service.SyncState);
            service.StateChanged += (sender, e) =>
            {
                after.Add(e.OldState + ">" + e.NewState);
                if (e.NewState != SynchronizationState.Processing) return;
                // A run asked for while one is processing is refused.
                nested ??= service.ProcessAsync().Result;
                if (after.Count > 3) secondRun.Release();
            };
            service.SyncIntervalMs = 50;

            await service.StartAsync();
            Assert.Equal(new[] { "Stopped>Starting", "Starting>Processing", "Processing>Idle" }, after.Take(3));
            Assert.Equal("Stopped>Starting:Stopped", before[0]);
            Assert.Equal(OperationStatus.SynchronizationPaused, nested.Status);
            Assert.True(await secondRun.WaitAsync(5000));

            await service.StopAsync();
            Assert.Equal(SynchronizationState.Stopped, service.SyncState);
            int count = after.Count;
            await Task.Delay(300);
            Assert.Equal(count, after.Count);

            // A run that fails (here a handler of its Processing state throws) leaves no run in progress.
            SyncronizationEvent failing = (sender, e) => { if (e.NewState == SynchronizationState.Processing) throw new InvalidOperationException(); };
            service.StateChanged += failing;
            Assert.Equal(OperationStatus.Exception, (await service.ProcessAsync()).Status);
            service.StateChanged -= failing;
            Assert.True((await service.ProcessAsync()).IsSuccess);

            // Disposed during a run, without a stop, it schedules no run on its disposed timer.
            await service.StopAsync();
            service.StateChanged += (sender, e) => { if (e.NewState == SynchronizationState.Processing) service.Dispose(); };
            await service.StartAsync();
        }
    }
}

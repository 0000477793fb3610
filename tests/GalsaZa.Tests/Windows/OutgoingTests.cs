using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using App.Interop;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;
using VirtualDrive;
using Xunit;

namespace GalsaZa.Tests.Windows
{
    /// <summary>Local changes reaching the remote storage (create, update, delete, move) and the outgoing sync.</summary>
    public class OutgoingTests : VirtualDriveTest
    {
        /// <summary>A folder beside the sync root where new items are made before they are moved in at once.</summary>
        private readonly string outside;

        private readonly ConcurrentQueue<ItemsChangeEventArgs> changed = new ConcurrentQueue<ItemsChangeEventArgs>();

        public OutgoingTests()
        {
            outside = Directory.CreateDirectory(UserRoot + "-outside").FullName;
            Engine.ItemsChanged += (sender, e) => changed.Enqueue(e);
        }

        public override void Dispose()
        {
            if (Engine.State == EngineState.Running) Engine.StopAsync().GetAwaiter().GetResult();
            base.Dispose();
            Directory.Delete(outside, true);
        }

        private static async Task WaitForAsync(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++) await Task.Delay(50);
            Assert.True(condition());
        }

        private static bool IsInSync(string path) => PlaceholderItem.TryGetInSyncByPath(path, out bool? inSync, out _) && inSync == true;

        /// <summary>Writes a new file beside the sync root and moves it in at once, as an editor saves it.</summary>
        private string MoveIn(string name, string content)
        {
            File.WriteAllText(Path.Combine(outside, name), content);
            string path = Path.Combine(UserRoot, name);
            File.Move(Path.Combine(outside, name), path);
            return path;
        }

        /// <summary>Starts the engine and moves a new file into the sync root; returns once it is created remotely.</summary>
        private async Task<string> CreateFileAsync(string name, string content)
        {
            if (Engine.State != EngineState.Running) await Engine.StartEngineAsync(false);
            string path = MoveIn(name, content);
            await WaitForAsync(() => IsInSync(path));
            return path;
        }

        private ulong StoreId(string folder) => ParentIdResolver.GetFileId(folder);

        [Fact]
        public async Task ANewFolderWithAFileIsCreatedRemotelyAndBothBecomeInSyncPlaceholders()
        {
            await Engine.StartEngineAsync(false);
            Directory.CreateDirectory(Path.Combine(outside, "docs"));
            File.WriteAllText(Path.Combine(outside, "docs", "a.txt"), "hello");
            string folder = Path.Combine(UserRoot, "docs");
            Directory.Move(Path.Combine(outside, "docs"), folder);
            string file = Path.Combine(folder, "a.txt");

            await WaitForAsync(() => IsInSync(file));
            string remoteFile = Path.Combine(RemoteRoot, "docs", "a.txt");
            Assert.Equal("hello", File.ReadAllText(remoteFile));
            Assert.Equal(remoteFile, Encoding.UTF8.GetString(Engine.Placeholders.GetItem(file).GetRemoteStorageItemId()));
            Assert.True(IsInSync(folder));
            // The watcher's operation reports the folder it created as a folder.
            Assert.Contains(changed, e => e.Path == folder && e.OperationType == OperationType.Create && e.ItemType == FileSystemItemType.Folder && e.Result.IsSuccess);
        }

        [Fact]
        public async Task AChangedFileIsUploadedByTheOutgoingSyncAndNotSentAgain()
        {
            string file = await CreateFileAsync("a.txt", "one");
            int offered = 0;
            Engine.ItemsChanging += (sender, e) => { if (e.OperationType == OperationType.Update && e.Path == file) Interlocked.Increment(ref offered); };

            await CloudFilesHost.WriteFileAsync(file, Encoding.UTF8.GetBytes("two"));
            Assert.False(IsInSync(file));
            await Engine.SyncService.ProcessAsync();

            Assert.Equal("two", File.ReadAllText(Path.Combine(RemoteRoot, "a.txt")));
            Assert.True(IsInSync(file));
            int afterFirstRun = offered;
            Assert.True(afterFirstRun > 0);
            await Engine.SyncService.ProcessAsync();
            Assert.Equal(afterFirstRun, offered);
        }

        [Fact]
        public async Task AFileAnApplicationCreatesEmptyAndThenWritesIsUploadedByTheOutgoingSync()
        {
            string file = await CreateFileAsync("a.txt", "");

            File.WriteAllText(file, "written later");
            Assert.False(IsInSync(file));
            await Engine.SyncService.ProcessAsync();

            Assert.Equal("written later", File.ReadAllText(Path.Combine(RemoteRoot, "a.txt")));
            Assert.True(IsInSync(file));
        }

        [Fact]
        public async Task AnItemOutOfSyncWithoutLocalContentChangesSendsOnlyItsMetadata()
        {
            string file = await CreateFileAsync("a.txt", "one");
            File.WriteAllText(Path.Combine(RemoteRoot, "a.txt"), "remote");
            Engine.Placeholders.GetItem(file).SetInSync(false);

            await Engine.SyncService.ProcessAsync();

            Assert.True(IsInSync(file));
            Assert.Equal("remote", File.ReadAllText(Path.Combine(RemoteRoot, "a.txt")));
            Assert.Contains(changed, e => e.Path == file && e.OperationType == OperationType.UpdateMetadata && e.Result.IsSuccess);
            Assert.DoesNotContain(changed, e => e.Path == file && e.OperationType == OperationType.Delete);
        }

        [Fact]
        public async Task ADeletedFileIsDeletedRemotelyAndTheStoreForgetsIt()
        {
            string file = await CreateFileAsync("a.txt", "one");
            Assert.True(Engine.FileSystemAccessor.HasEntryData(StoreId(UserRoot), "a.txt"));

            Assert.True(await CloudFilesHost.DeleteAsync(file));

            Assert.False(File.Exists(file));
            Assert.False(File.Exists(Path.Combine(RemoteRoot, "a.txt")));
            Assert.False(Engine.FileSystemAccessor.HasEntryData(StoreId(UserRoot), "a.txt"));
        }

        [Fact]
        public async Task TheApplicationRefusesADeleteThroughItemsChangingAndIsToldOfItThroughItemsChanged()
        {
            string file = await CreateFileAsync("a.txt", "one");
            Engine.ItemsChanging += (sender, e) => { if (e.OperationType == OperationType.Delete) e.Result = new OperationResult(OperationStatus.Failed); };

            Assert.False(await CloudFilesHost.DeleteAsync(file));

            Assert.True(File.Exists(file));
            Assert.True(File.Exists(Path.Combine(RemoteRoot, "a.txt")));
            Assert.Contains(changed, e => e.Path == file && e.OperationType == OperationType.Delete && e.Result.Status == OperationStatus.Failed);
        }

        [Fact]
        public async Task ARenameIntoAnotherFolderMovesTheRemoteItemAndTheStoreFollows()
        {
            string file = await CreateFileAsync("a.txt", "one");
            string folder = Path.Combine(UserRoot, "docs");
            Directory.CreateDirectory(folder);
            await WaitForAsync(() => IsInSync(folder));
            string target = Path.Combine(folder, "b.txt");

            Assert.True(await CloudFilesHost.RenameAsync(file, target));

            Assert.False(File.Exists(Path.Combine(RemoteRoot, "a.txt")));
            Assert.Equal("one", File.ReadAllText(Path.Combine(RemoteRoot, "docs", "b.txt")));
            Assert.True(IsInSync(target));
            Assert.False(Engine.FileSystemAccessor.HasEntryData(StoreId(UserRoot), "a.txt"));
            Assert.True(Engine.FileSystemAccessor.HasEntryData(StoreId(folder), "b.txt"));
        }

        [Fact]
        public async Task AFolderIsRenamedWithItsContentAndDeletedRemotely()
        {
            await Engine.StartEngineAsync(false);
            Directory.CreateDirectory(Path.Combine(outside, "docs"));
            File.WriteAllText(Path.Combine(outside, "docs", "a.txt"), "one");
            Directory.Move(Path.Combine(outside, "docs"), Path.Combine(UserRoot, "docs"));
            await WaitForAsync(() => IsInSync(Path.Combine(UserRoot, "docs", "a.txt")));
            string folder = Path.Combine(UserRoot, "papers");

            Assert.True(await CloudFilesHost.RenameAsync(Path.Combine(UserRoot, "docs"), folder));

            Assert.False(Directory.Exists(Path.Combine(RemoteRoot, "docs")));
            Assert.Equal("one", File.ReadAllText(Path.Combine(RemoteRoot, "papers", "a.txt")));
            Assert.True(IsInSync(folder));
            Assert.Equal((true, "papers"), await Engine.FileSystemAccessor.TryGetEntryPathAsync(StoreId(folder), default));
            // The file in the renamed folder is still found under its remote id.
            await CloudFilesHost.WriteFileAsync(Path.Combine(folder, "a.txt"), Encoding.UTF8.GetBytes("two"));
            await Engine.SyncService.ProcessAsync();
            Assert.Equal("two", File.ReadAllText(Path.Combine(RemoteRoot, "papers", "a.txt")));

            ulong folderId = StoreId(folder);
            Assert.True(await CloudFilesHost.DeleteAsync(folder));

            Assert.False(Directory.Exists(Path.Combine(RemoteRoot, "papers")));
            Assert.False((await Engine.FileSystemAccessor.TryReadEntryAsync(folderId)).Item1);
        }

        [Fact]
        public async Task AMoveOutOfTheSyncRootIsADelete()
        {
            string file = await CreateFileAsync("a.txt", "one");

            Assert.True(await CloudFilesHost.RenameAsync(file, Path.Combine(outside, "a.txt")));

            Assert.Equal("one", File.ReadAllText(Path.Combine(outside, "a.txt")));
            Assert.False(File.Exists(Path.Combine(RemoteRoot, "a.txt")));
            Assert.False(Engine.FileSystemAccessor.HasEntryData(StoreId(UserRoot), "a.txt"));
        }

        [Fact]
        public async Task TheOutgoingSyncSendsWhatWasCreatedChangedMovedAndDeletedWhileTheEngineWasStopped()
        {
            string changedFile = await CreateFileAsync("changed.txt", "one");
            string movedFile = await CreateFileAsync("moved.txt", "moved");
            string deletedFile = await CreateFileAsync("deleted.txt", "deleted");
            await Engine.StopAsync();

            File.WriteAllText(Path.Combine(UserRoot, "new.txt"), "new");
            File.WriteAllText(Path.Combine(UserRoot, "refused.txt"), "refused");
            await CloudFilesHost.WriteFileAsync(changedFile, Encoding.UTF8.GetBytes("two"));
            Assert.True(await CloudFilesHost.RenameAsync(movedFile, Path.Combine(UserRoot, "renamed.txt")));
            Assert.True(await CloudFilesHost.DeleteAsync(deletedFile));
            // The application refuses one of the operations the sync offers it.
            Engine.ItemsChanging += (sender, e) => { if (e.Items?.Any(item => item.Name == "refused.txt") == true) e.Result = new OperationResult(OperationStatus.Failed); };
            await Engine.StartEngineAsync(false);
            await Engine.SyncService.ProcessAsync();

            Assert.Equal("new", File.ReadAllText(Path.Combine(RemoteRoot, "new.txt")));
            Assert.Equal("two", File.ReadAllText(Path.Combine(RemoteRoot, "changed.txt")));
            Assert.False(File.Exists(Path.Combine(RemoteRoot, "moved.txt")));
            Assert.Equal("moved", File.ReadAllText(Path.Combine(RemoteRoot, "renamed.txt")));
            Assert.False(File.Exists(Path.Combine(RemoteRoot, "deleted.txt")));
            Assert.False(File.Exists(Path.Combine(RemoteRoot, "refused.txt")));
            Assert.False(PlaceholderItem.IsPlaceholder(Path.Combine(UserRoot, "refused.txt")));
            Assert.All(new[] { "new.txt", "changed.txt", "renamed.txt" }, name => Assert.True(IsInSync(Path.Combine(UserRoot, name))));
        }

        [Fact]
        public async Task AFailedSyncRunDoesNotLeaveTheServiceProcessing()
        {
            using BatchEngine engine = new BatchEngine(UserRoot, RemoteRoot);
            await engine.StartEngineAsync(false);
            engine.Disconnect();

            // Hydration refuses to run while disconnected; the next run is not reported as paused.
            Assert.Equal(OperationStatus.Exception, (await engine.SyncService.ProcessAsync()).Status);
            Assert.Equal(OperationStatus.Exception, (await engine.SyncService.ProcessAsync()).Status);
            await engine.StopAsync();
        }

        [Fact]
        public async Task ABatchEngineGetsTheUpdatesAndMovesAndTheEngineFinishesThemLocally()
        {
            using BatchEngine engine = new BatchEngine(UserRoot, RemoteRoot);
            await engine.StartEngineAsync(false);
            string folder = Path.Combine(UserRoot, "docs");
            Directory.CreateDirectory(folder);
            MoveIn("a.txt", "one");
            MoveIn("b.txt", "b");
            await WaitForAsync(() => IsInSync(folder) && IsInSync(Path.Combine(UserRoot, "a.txt")) && IsInSync(Path.Combine(UserRoot, "b.txt")));
            string moved = Path.Combine(folder, "c.txt");
            await engine.StopAsync();
            await CloudFilesHost.WriteFileAsync(Path.Combine(UserRoot, "a.txt"), Encoding.UTF8.GetBytes("two"));
            Assert.True(await CloudFilesHost.RenameAsync(Path.Combine(UserRoot, "b.txt"), moved));
            await engine.StartEngineAsync(false);

            await engine.SyncService.ProcessAsync();

            Assert.Equal("two", File.ReadAllText(Path.Combine(RemoteRoot, "a.txt")));
            Assert.True(IsInSync(Path.Combine(UserRoot, "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(RemoteRoot, "docs", "c.txt")));
            Assert.True(IsInSync(moved));
            Assert.True(engine.FileSystemAccessor.HasEntryData(StoreId(folder), "c.txt"));
            Assert.False(engine.FileSystemAccessor.HasEntryData(StoreId(UserRoot), "b.txt"));
            await engine.StopAsync();
        }

        /// <summary>An application engine that sends the outgoing sync's updates, moves and deletes in batches.</summary>
        private class BatchEngine : VirtualEngine, IBatch
        {
            public BatchEngine(string userRoot, string remoteRoot) : base(null, null, userRoot, remoteRoot) { }

            public void Disconnect() => State = EngineState.IsDisconnected;

            private async Task<VirtualFileSystemItem> GetItemAsync(Operation operation)
                => (VirtualFileSystemItem)await GetFileSystemItemAsync(operation.RemoteStorageItemId, operation.ItemType, null);

            public async Task MoveAsync(IEnumerable<MoveOperation> operations, CancellationToken cancellationToken = default)
            {
                foreach (MoveOperation operation in operations)
                {
                    await (await GetItemAsync(operation)).MoveToCompletionAsync(operation.TargetUserFileSystemPath, operation.TargetFolderRemoteStorageItemId, null, operation.Result, cancellationToken);
                }
            }

            public async Task UpdateAsync(IEnumerable<Operation> operations, CancellationToken cancellationToken = default)
            {
                foreach (Operation operation in operations)
                {
                    File.Copy(operation.UserFileSystemPath, ((VirtualFile)await GetItemAsync(operation)).RemotePath, true);
                    operation.Result.SetInSync = true;
                }
            }

            public async Task DeleteAsync(IEnumerable<Operation> operations, CancellationToken cancellationToken = default)
            {
                foreach (Operation operation in operations)
                {
                    await (await GetItemAsync(operation)).DeleteCompletionAsync(null, operation.Result, cancellationToken);
                }
            }
        }
    }
}

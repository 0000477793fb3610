using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using App.Interop;
using App.Storage;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Synchronization;
using GalsaZa.FileSystem.Windows;
using VirtualDrive;
using Xunit;

namespace GalsaZa.Tests.Windows
{
    /// <summary>Changes of the remote storage folder reach the user folder through the engine's server notifications.</summary>
    public class IncomingTests : VirtualDriveTest
    {
        /// <summary>Metadata of an item of the remote folder, as the application reads it.</summary>
        private IMetadata Remote(string relativePath)
        {
            string path = Path.Combine(RemoteRoot, relativePath);
            return VirtualFileSystemItem.GetMetadata(Directory.Exists(path) ? new DirectoryInfo(path) : new FileInfo(path));
        }

        [Fact]
        public async Task CreateAddsPlaceholdersToAListedOrPinnedFolderAndNothingToANeverListedOne()
        {
            await StartListedAsync("sub/");
            File.WriteAllText(Path.Combine(RemoteRoot, "new.txt"), "new");
            File.WriteAllText(Path.Combine(RemoteRoot, "sub", "inner.txt"), "inner");

            OperationResult created = await Engine.ServerNotifications(UserRoot).CreateAsync(new[] { Remote("new.txt") });
            OperationResult notListed = await Engine.ServerNotifications(Local("sub")).CreateAsync(new[] { Remote("sub/inner.txt") });

            Assert.True(created.IsSuccess);
            Assert.True(PlaceholderItem.IsPlaceholder(Local("new.txt")));
            Assert.Equal(3, new FileInfo(Local("new.txt")).Length);
            Assert.Equal(Remote("new.txt").RemoteStorageItemId, Engine.Placeholders.GetItem(Local("new.txt")).GetRemoteStorageItemId());
            // The new item is found by its remote id.
            Assert.Equal(Local("new.txt"), await Engine.Placeholders.FindPathByRemoteStorageIdAsync(Remote("new.txt").RemoteStorageItemId));
            // Listing the folder wrote the folder's own record to the store, with its identity.
            (_, byte[] record) = await Engine.FileSystemAccessor.TryReadBytesAsync(ParentIdResolver.GetFileId(UserRoot), default);
            Assert.Equal(Remote("").RemoteStorageItemId, RemoteItemInfo.ParseRemoteItemInfo(record, true).RemoteStorageItemId);
            Assert.Equal(OperationStatus.NotPopulated, notListed.Status);
            Assert.Empty(Directory.GetFileSystemEntries(Local("sub")));

            // The user pins the folder (always keep on this device): it takes new items though never listed.
            FileSystemState.Get(Local("sub"), true).Pinned = true;
            Assert.True((await Engine.ServerNotifications(Local("sub")).CreateAsync(new[] { Remote("sub/inner.txt") })).IsSuccess);
            Assert.True(File.Exists(Local("sub/inner.txt")));
        }

        [Fact]
        public async Task UpdateWritesChangedMetadataAndLeavesAnItemNotInSyncAsAConflict()
        {
            await StartListedAsync("a.txt", "b.txt");
            DateTime time = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            File.WriteAllText(Path.Combine(RemoteRoot, "a.txt"), "longer content");
            File.SetLastWriteTimeUtc(Path.Combine(RemoteRoot, "a.txt"), time);
            IMetadata metadata = Remote("a.txt");
            metadata.RemoteStorageItemId = Encoding.UTF8.GetBytes("another id");

            OperationResult updated = await Engine.ServerNotifications(Local("a.txt")).UpdateAsync(metadata);

            Assert.True(updated.IsSuccess);
            Assert.Equal(14, new FileInfo(Local("a.txt")).Length);
            Assert.Equal(time, File.GetLastWriteTimeUtc(Local("a.txt")));
            Assert.Equal("another id", Encoding.UTF8.GetString(Engine.Placeholders.GetItem(Local("a.txt")).GetRemoteStorageItemId()));
            Assert.True(Engine.Placeholders.GetItem(Local("a.txt")).GetInSync());

            // b.txt was changed locally and not sent yet: the remote change does not overwrite it.
            Engine.Placeholders.GetItem(Local("b.txt")).SetInSync(false);
            File.WriteAllText(Path.Combine(RemoteRoot, "b.txt"), "remote change");
            OperationResult conflict = await Engine.ServerNotifications(Local("b.txt")).UpdateAsync(Remote("b.txt"));

            Assert.Equal(OperationStatus.Conflict, conflict.Status);
            Assert.Equal(5, new FileInfo(Local("b.txt")).Length);
            Assert.True(Engine.Placeholders.GetItem(Local("b.txt")).GetErrorStatus());
        }

        [Fact]
        public async Task UpdateOfAFileWhoseContentIsOnTheDiskGivesTheNewContentWithItsNewLength()
        {
            await StartListedAsync("a.txt");
            await CloudFilesHost.ReadFileAsync(Local("a.txt"));
            File.WriteAllText(Path.Combine(RemoteRoot, "a.txt"), "a longer remote content");
            IFileMetadata metadata = (IFileMetadata)Remote("a.txt");
            metadata.ContentETag = "2";

            Assert.True((await Engine.ServerNotifications(Local("a.txt")).UpdateAsync(metadata)).IsSuccess);

            Assert.Equal("a longer remote content", Encoding.UTF8.GetString(await CloudFilesHost.ReadFileAsync(Local("a.txt"))));
        }

        [Fact]
        public async Task DeleteRemovesAnInSyncItemAndKeepsAndReportsOneWithUnsentChanges()
        {
            await StartListedAsync("a.txt", "b.txt");
            List<ItemsChangeAfterEventArgs> reported = new List<ItemsChangeAfterEventArgs>();
            Engine.ItemsChanged += (sender, e) => reported.Add(e);

            OperationResult deleted = await Engine.ServerNotifications(Remote("a.txt").RemoteStorageItemId).DeleteAsync();
            Engine.Placeholders.GetItem(Local("b.txt")).SetInSync(false);
            OperationResult kept = await Engine.ServerNotifications(Local("b.txt")).DeleteAsync();

            Assert.True(deleted.IsSuccess);
            Assert.False(File.Exists(Local("a.txt")));
            // The store forgets it too, so the outgoing sync does not take it for a local delete.
            Assert.False(Engine.FileSystemAccessor.HasEntryData(ParentIdResolver.GetFileId(UserRoot), "a.txt"));
            Assert.Equal(OperationStatus.Conflict, kept.Status);
            Assert.True(File.Exists(Local("b.txt")));
            Assert.True(Engine.Placeholders.GetItem(Local("b.txt")).GetErrorStatus());
            Assert.Equal(new[] { OperationStatus.Success, OperationStatus.Conflict }, reported.Select(e => e.Result.Status));
            Assert.Equal(Local("b.txt"), reported[1].Path);
            // The root is never deleted by the remote storage.
            Assert.Equal(OperationStatus.RootItem, (await Engine.ServerNotifications(UserRoot).DeleteAsync()).Status);
        }

        [Fact]
        public async Task AFolderHoldingAnItemWithUnsentChangesIsKeptAndOneInSyncIsDeletedWithItsStoreRecords()
        {
            await StartListedAsync("docs/", "docs/a.txt");
            await CloudFilesHost.OpenFolderAsync(Local("docs"));
            ulong docsId = ParentIdResolver.GetFileId(Local("docs"));
            Engine.Placeholders.GetItem(Local("docs/a.txt")).SetInSync(false);

            OperationResult kept = await Engine.ServerNotifications(Local("docs")).DeleteAsync();
            Engine.Placeholders.GetItem(Local("docs/a.txt")).SetInSync(true);
            OperationResult deleted = await Engine.ServerNotifications(Local("docs")).DeleteAsync();

            Assert.Equal(OperationStatus.Conflict, kept.Status);
            Assert.True(deleted.IsSuccess);
            Assert.False(Directory.Exists(Local("docs")));
            Assert.DoesNotContain(docsId, Engine.FileSystemAccessor.EnumerateEntryIds());
        }

        [Fact]
        public async Task MoveByParentIdAndByPathMovesThePlaceholderAndItsStoreRecord()
        {
            await StartListedAsync("a.txt", "b.txt", "sub/");
            await CloudFilesHost.OpenFolderAsync(Local("sub"));
            ulong rootId = ParentIdResolver.GetFileId(UserRoot), subId = ParentIdResolver.GetFileId(Local("sub"));

            OperationResult moved = await Engine.ServerNotifications(Local("a.txt")).MoveToAsync(Remote("sub").RemoteStorageItemId, "renamed.txt", null);
            OperationResult renamed = await Engine.ServerNotifications(Local("b.txt")).MoveToAsync(Local("b2.txt"), null);

            Assert.True(moved.IsSuccess);
            Assert.False(File.Exists(Local("a.txt")));
            Assert.Equal(Remote("a.txt").RemoteStorageItemId, Engine.Placeholders.GetItem(Local("sub/renamed.txt")).GetRemoteStorageItemId());
            Assert.True(Engine.FileSystemAccessor.HasEntryData(subId, "renamed.txt"));
            Assert.False(Engine.FileSystemAccessor.HasEntryData(rootId, "a.txt"));
            Assert.True(renamed.IsSuccess);
            Assert.True(File.Exists(Local("b2.txt")));
            Assert.True(Engine.FileSystemAccessor.HasEntryData(rootId, "b2.txt"));
            Assert.False(Engine.FileSystemAccessor.HasEntryData(rootId, "b.txt"));
            Assert.True(Engine.Placeholders.GetItem(Local("b2.txt")).GetInSync());
        }

        [Fact]
        public async Task ProcessChangesAppliesEachChangeSinceTheSavedTokenAndTheSyncServiceRunsItWhenPooling()
        {
            await StartListedAsync("moved.txt", "updated.txt", "deleted.txt");
            File.WriteAllText(Path.Combine(RemoteRoot, "created.txt"), "created");
            File.WriteAllText(Path.Combine(RemoteRoot, "updated.txt"), "updated, longer");
            IMetadata moved = Remote("moved.txt");
            moved.Name = "renamed.txt";
            Engine.ChangeLog.Add(new ChangedItem(Change.Changed, Remote("created.txt")));
            Engine.ChangeLog.Add(new ChangedItem(Change.Changed, Remote("updated.txt")));
            Engine.ChangeLog.Add(new ChangedItem(Change.Changed, moved));
            Engine.ChangeLog.Add(new ChangedItem(Change.Deleted, Remote("deleted.txt")));

            OperationResult result = await ((ServerNotificationHandler)Engine.ServerNotifications()).ProcessChangesAsync();

            Assert.True(result.IsSuccess);
            Assert.True(PlaceholderItem.IsPlaceholder(Local("created.txt")));
            Assert.Equal(15, new FileInfo(Local("updated.txt")).Length);
            Assert.True(File.Exists(Local("renamed.txt")));
            Assert.False(File.Exists(Local("moved.txt")));
            Assert.False(File.Exists(Local("deleted.txt")));
            Assert.Equal("4", SavedToken());

            // In its pooling mode the sync service asks for the changes after the saved token only.
            Engine.ChangeLog.Add(new ChangedItem(Change.Deleted, Remote("created.txt")));
            File.Delete(Path.Combine(RemoteRoot, "created.txt"));
            Engine.SyncService.IncomingSyncMode = IncomingSyncMode.Pooling;
            Assert.True((await Engine.SyncService.ProcessAsync()).IsSuccess);
            Assert.False(File.Exists(Local("created.txt")));
            Assert.True(File.Exists(Local("renamed.txt")));
            Assert.Equal("5", SavedToken());
        }

        private string SavedToken()
        {
            ((IDictionary<string, IDataItem>)Engine.Placeholders.GetRootItem().Properties).TryGetValue(Localization.StringTable.DecodedText197(), out IDataItem token);
            return token.TryGetValue(out string value) ? value : null;
        }

        [Fact]
        public async Task ProcessChangesSkipsEmptyAndIncompleteChangesAndDoesNothingOnAStoppedEngine()
        {
            await StartListedAsync();
            File.WriteAllText(Path.Combine(RemoteRoot, "a.txt"), "a");
            File.WriteAllText(Path.Combine(RemoteRoot, "b.txt"), "b");
            IMetadata noParent = Remote("b.txt");
            noParent.RemoteStorageParentItemId = null;
            IMetadata noId = Remote("b.txt");
            noId.RemoteStorageItemId = null;
            Engine.ChangeLog.AddRange(new[] { null, new ChangedItem(Change.Changed, noParent), new ChangedItem(Change.Changed, noId), new ChangedItem(Change.Changed, Remote("a.txt")) });
            ServerNotificationHandler handler = (ServerNotificationHandler)Engine.ServerNotifications();
            List<ItemsChangeAfterEventArgs> changed = new List<ItemsChangeAfterEventArgs>();
            Engine.ItemsChanged += (sender, e) => changed.Add(e);

            await Engine.StopAsync();
            Assert.False((await handler.ProcessChangesAsync()).IsSuccess);
            Assert.False(File.Exists(Local("a.txt")));

            await Engine.StartEngineAsync(false);
            Assert.True((await handler.ProcessChangesAsync()).IsSuccess);
            Assert.True(File.Exists(Local("a.txt")));
            Assert.False(File.Exists(Local("b.txt")));
            Assert.DoesNotContain(changed, e => e.Result.Status == OperationStatus.Exception);
            Assert.Equal("4", SavedToken());
        }

        [Fact]
        public async Task ProcessChangesHoldsTheChangeOfALockedItemUntilTheRunAfterItsUnlock()
        {
            await StartListedAsync("a.txt");
            Assert.True((await Engine.ClientNotifications(Local("a.txt")).LockAsync(LockMode.Manual, default)).IsSuccess);
            IMetadata renamed = Remote("a.txt");
            renamed.Name = "renamed.txt";
            Engine.ChangeLog.Add(new ChangedItem(Change.Changed, renamed));
            Engine.SyncService.IncomingSyncMode = IncomingSyncMode.Pooling;

            Assert.True((await Engine.SyncService.ProcessAsync()).IsSuccess);
            Assert.True(File.Exists(Local("a.txt")));
            Assert.Equal("1", SavedToken());

            Assert.True((await Engine.ClientNotifications(Local("a.txt")).UnlockItemAsync(false, default)).IsSuccess);
            Assert.True((await Engine.SyncService.ProcessAsync()).IsSuccess);
            Assert.True(File.Exists(Local("renamed.txt")));
            Assert.False(File.Exists(Local("a.txt")));
        }

        [Fact]
        public async Task MoveIntoAFolderNotListedUnknownOrOffTheDriveDeletesTheItemAndAMissingSourceIsCreatedAtTheTarget()
        {
            await StartListedAsync("a.txt", "b.txt", "c.txt", "sub/");
            byte[] rootId = Remote("").RemoteStorageItemId;

            // The moved item shows up when "sub" is listed; until then the local copy goes.
            OperationResult intoNotListed = await Engine.ServerNotifications(Local("a.txt")).MoveToAsync(Remote("sub").RemoteStorageItemId, "a.txt", null);
            OperationResult intoUnknown = await Engine.ServerNotifications(Local("b.txt")).MoveToAsync(Encoding.UTF8.GetBytes("/not/synchronized"), "b.txt", null);
            OperationResult offTheDrive = await Engine.ServerNotifications(Local("c.txt")).MoveToAsync(Path.Combine(RemoteRoot, "c.txt"), null);
            File.WriteAllText(Path.Combine(RemoteRoot, "d.txt"), "d");
            OperationResult missingSource = await Engine.ServerNotifications(Local("gone.txt")).MoveToAsync(rootId, "d.txt", Remote("d.txt"));

            Assert.True(intoNotListed.IsSuccess);
            Assert.False(File.Exists(Local("a.txt")));
            Assert.Empty(Directory.GetFileSystemEntries(Local("sub")));
            Assert.True(intoUnknown.IsSuccess);
            Assert.False(File.Exists(Local("b.txt")));
            Assert.True(offTheDrive.IsSuccess);
            Assert.False(File.Exists(Local("c.txt")));
            Assert.True(missingSource.IsSuccess);
            Assert.True(PlaceholderItem.IsPlaceholder(Local("d.txt")));
        }

        [Fact]
        public async Task MoveOfAPlaceholderWhoseIdentityIsOnlyInTheStoreMovesItsStoreRecord()
        {
            await StartListedAsync("a.txt");
            ulong rootId = ParentIdResolver.GetFileId(UserRoot);
            // The placeholder lost its identity; the store still holds it.
            FileSystemState.Get(Local("a.txt"), false).Identity = Array.Empty<byte>();

            OperationResult moved = await Engine.ServerNotifications(Local("a.txt")).MoveToAsync(Remote("").RemoteStorageItemId, "b.txt", null);

            Assert.True(moved.IsSuccess);
            Assert.True(Engine.FileSystemAccessor.HasEntryData(rootId, "b.txt"));
            Assert.False(Engine.FileSystemAccessor.HasEntryData(rootId, "a.txt"));
            Assert.Equal(Remote("a.txt").RemoteStorageItemId, Engine.Placeholders.GetItem(Local("b.txt")).GetRemoteStorageItemId());
        }

        [Fact]
        public async Task FilteredItemsAreNotCreatedAndARefusedChangeCreatesNothing()
        {
            await StartListedAsync();
            foreach (string name in new[] { "keep.txt", "skip.tmp", "later.txt" }) File.WriteAllText(Path.Combine(RemoteRoot, name), name);
            Engine.Filters.Add(new SkipTemporaryFiles());

            OperationResult filtered = await Engine.ServerNotifications(UserRoot).CreateAsync(new[] { Remote("keep.txt"), Remote("skip.tmp") });
            Engine.ItemsChanging += (sender, e) => e.Result = new OperationResult(OperationStatus.Failed);
            OperationResult refused = await Engine.ServerNotifications(UserRoot).CreateAsync(new[] { Remote("later.txt") });

            Assert.True(filtered.IsSuccess);
            Assert.True(File.Exists(Local("keep.txt")));
            Assert.False(File.Exists(Local("skip.tmp")));
            Assert.False(refused.IsSuccess);
            Assert.False(File.Exists(Local("later.txt")));
        }

        private class SkipTemporaryFiles : IFileSystemFilter
        {
            public async Task<bool> FilterAsync(SyncDirection direction, OperationType operationType, string userFileSystemPath, FileSystemItemType itemType, string userFileSystemNewPath, IOperationContext operationContext)
                => Path.GetExtension(userFileSystemPath) == ".tmp";
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using App.Interop;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;
using Xunit;

namespace GalsaZa.Tests.Windows
{
    public class FolderListingTests : VirtualDriveTest
    {
        /// <summary>Skips items whose name ends with ".tmp".</summary>
        private class TempFileFilter : FileSystemFilter
        {
            public override async Task<bool> FilterAsync(SyncDirection direction, OperationType operationType, string path, FileSystemItemType itemType, string newPath, IOperationContext operationContext)
            {
                await base.FilterAsync(direction, operationType, path, itemType, newPath, operationContext);
                return path.EndsWith(".tmp");
            }
        }

        private string Remote(string name) => Path.Combine(RemoteRoot, name);

        [Fact]
        public async Task OpeningAFolderListsTheRemoteChildrenAsPlaceholdersInSync()
        {
            File.WriteAllText(Remote("a.txt"), "hello");
            DateTime written = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            File.SetLastWriteTimeUtc(Remote("a.txt"), written);
            Directory.CreateDirectory(Remote("docs"));
            File.WriteAllText(Remote("docs/b.txt"), "world!");
            List<string> events = new List<string>();
            // The watcher's events about the new files (outgoing, nothing changed) are left out.
            Engine.ItemsChanged += (sender, e) => { if (e.Direction == SyncDirection.Incoming) events.Add(e.OperationType + " " + e.Result.Status + " " + string.Join(",", e.Items.Select(item => item.Name).OrderBy(name => name))); };
            await Engine.StartEngineAsync(processChanges: false);

            string[] entries = await CloudFilesHost.OpenFolderAsync(UserRoot);

            Assert.Equal(new[] { Local("a.txt"), Local("docs") }, entries.OrderBy(entry => entry));
            Assert.Equal(5, new FileInfo(Local("a.txt")).Length);
            Assert.Equal(written, File.GetLastWriteTimeUtc(Local("a.txt")));
            Assert.True(Directory.Exists(Local("docs")));
            foreach (string name in new[] { "a.txt", "docs" })
            {
                PlaceholderItem item = Engine.Placeholders.GetItem(Local(name));
                Assert.Equal(PlaceholderState.Placeholder | PlaceholderState.InSync, item.GetState());
                Assert.Equal(Remote(name), Encoding.UTF8.GetString(item.GetRemoteStorageItemId()));
            }
            // The store records the items under their parent's file id and name, and folders under their own.
            (bool found, byte[] data, _) = await Engine.FileSystemAccessor.ReadDataWithStatusAsync(ParentIdResolver.GetFileId(UserRoot), "a.txt", default);
            Assert.True(found);
            Assert.Equal(Remote("a.txt"), Encoding.UTF8.GetString(RemoteItemInfo.ParseRemoteItemInfo(data, true).RemoteStorageItemId));
            (found, data) = await Engine.FileSystemAccessor.TryReadBytesAsync(ParentIdResolver.GetFileId(Local("docs")), default);
            Assert.True(found);
            Assert.Equal(Remote("docs"), Encoding.UTF8.GetString(RemoteItemInfo.ParseRemoteItemInfo(data, true).RemoteStorageItemId));
            Assert.Equal(new[] { "CfTransferPlaceholders Success a.txt,docs", "Populate Success a.txt,docs" }, events);

            // A listed folder is not listed again; a subfolder is listed when it is opened.
            await CloudFilesHost.OpenFolderAsync(UserRoot);
            Assert.Equal(new[] { Local("docs/b.txt") }, await CloudFilesHost.OpenFolderAsync(Local("docs")));
            Assert.Equal(4, events.Count);
        }

        [Fact]
        public async Task AFilteredChildDoesNotAppearAndAnEmptyFolderIsListed()
        {
            File.WriteAllText(Remote("keep.txt"), "k");
            File.WriteAllText(Remote("skip.tmp"), "s");
            Directory.CreateDirectory(Remote("empty"));
            Engine.Filters.Add(new TempFileFilter());
            await Engine.StartEngineAsync(processChanges: false);

            Assert.Equal(new[] { Local("empty"), Local("keep.txt") }, (await CloudFilesHost.OpenFolderAsync(UserRoot)).OrderBy(entry => entry));
            Assert.Empty(await CloudFilesHost.OpenFolderAsync(Local("empty")));
            Assert.Equal(PlaceholderState.Placeholder | PlaceholderState.InSync, Engine.Placeholders.GetItem(Local("empty")).GetState());
        }

        [Fact]
        public async Task AFolderWithALongRemoteIdIsListedAndStored()
        {
            // Its remote id (the remote path) is 120 bytes long.
            string name = new string('d', 120 - RemoteRoot.Length - 1);
            Directory.CreateDirectory(Remote(name));
            List<string> errors = new List<string>();
            Engine.Error += (sender, e) => errors.Add(e.Message);
            await StartListedAsync();

            Assert.Equal(PlaceholderState.Placeholder | PlaceholderState.InSync, Engine.Placeholders.GetItem(Local(name)).GetState());
            (bool found, _) = await Engine.FileSystemAccessor.TryReadBytesAsync(ParentIdResolver.GetFileId(Local(name)), default);
            Assert.True(found);
            Assert.Empty(errors);
        }

        [Fact]
        public async Task AFailedListingRaisesAnErrorAndTheFolderIsAskedForAgain()
        {
            Directory.CreateDirectory(Remote("docs"));
            List<string> errors = new List<string>();
            Engine.Error += (sender, e) => errors.Add(e.SourcePath + " " + e.Exception?.GetType().Name);
            await Engine.StartEngineAsync(processChanges: false);
            await CloudFilesHost.OpenFolderAsync(UserRoot);
            Directory.Delete(Remote("docs"));

            Assert.Empty(await CloudFilesHost.OpenFolderAsync(Local("docs")));
            Assert.Equal(new[] { Local("docs") + " DirectoryNotFoundException" }, errors);

            Directory.CreateDirectory(Remote("docs"));
            File.WriteAllText(Remote("docs/b.txt"), "b");
            Assert.Equal(new[] { Local("docs/b.txt") }, await CloudFilesHost.OpenFolderAsync(Local("docs")));
        }

        /// <summary>An application folder that returns its children in two blocks.</summary>
        private class TwoBlockFolder : VirtualDrive.VirtualFolder
        {
            public TwoBlockFolder(string remotePath) : base(remotePath) { }

            public override async Task GetChildrenAsync(string pattern, IOperationContext operationContext, IFolderListingResultContext resultContext, System.Threading.CancellationToken cancellationToken = default)
            {
                IMetadata[] children = new DirectoryInfo(RemotePath).EnumerateFileSystemInfos(pattern).Select(GetMetadata).ToArray();
                await resultContext.ReturnChildrenAsync(children.Take(1).ToArray(), children.Length, true, cancellationToken);
                await resultContext.ReturnChildrenAsync(children.Skip(1).ToArray(), children.Length, true, cancellationToken);
            }
        }

        private class TwoBlockEngine : VirtualDrive.VirtualEngine
        {
            public TwoBlockEngine(string userRoot, string remoteRoot) : base(null, null, userRoot, remoteRoot) { }

            public override async Task<IFileSystemItem> GetFileSystemItemAsync(byte[] itemId, FileSystemItemType itemType, IContext context, ILogger logger = null)
                => itemType == FileSystemItemType.Folder
                    ? new TwoBlockFolder(itemId == null ? RemoteStorageRootPath : Encoding.UTF8.GetString(itemId))
                    : await base.GetFileSystemItemAsync(itemId, itemType, context, logger);
        }

        [Fact]
        public async Task AListingReturnedInBlocksKeepsTheItemsOfEveryBlock()
        {
            File.WriteAllText(Remote("a.txt"), "a");
            File.WriteAllText(Remote("b.txt"), "b");
            using TwoBlockEngine engine = new TwoBlockEngine(UserRoot, RemoteRoot);
            await engine.StartEngineAsync(processChanges: false);

            await CloudFilesHost.OpenFolderAsync(UserRoot);

            Assert.True(PlaceholderItem.IsPlaceholder(Local("a.txt")));
            Assert.True(PlaceholderItem.IsPlaceholder(Local("b.txt")));
        }
    }
}

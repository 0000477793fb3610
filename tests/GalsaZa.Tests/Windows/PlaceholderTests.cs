using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;
using Xunit;

namespace GalsaZa.Tests.Windows
{
    /// <summary>An application's engine over a temporary folder; it only serves what these tests reach.</summary>
    internal class FolderEngine : EngineWindows
    {
        public FolderEngine(string path) : base(null, null, path) { }

        public override Task StartAsync(bool processChanges = true, CancellationToken cancellationToken = default) => Task.CompletedTask;
        public override Task StopAsync() => Task.CompletedTask;
        public override Task<IFileSystemItem> GetFileSystemItemAsync(byte[] itemId, FileSystemItemType itemType, IContext context, ILogger logger = null) => throw new NotSupportedException();
        public override Task<bool> FilterAsync(SyncDirection direction, OperationType operationType, string userFileSystemPath, FileSystemItemType itemType, string userFileSystemNewPath, IOperationContext operationContext) => Task.FromResult(false);
        public override void SetRemoteStorageRootItemId(byte[] remoteStorageRootItemId) { }
        public override IServerCollectionNotifications ServerNotifications(string userFileSystemPath = null, ILogger logger = null) => throw new NotSupportedException();
        public override IServerCollectionNotifications ServerNotifications(byte[] remoteStorageItemId, ILogger logger = null) => throw new NotSupportedException();
    }

    public class PlaceholderTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "galsaza-002-" + Guid.NewGuid().ToString("N"));

        public PlaceholderTests() => Directory.CreateDirectory(root);

        public void Dispose() => Directory.Delete(root, true);

        [Fact]
        public async Task ConvertedFileIsAnInSyncPlaceholderHoldingItsRemoteId()
        {
            FolderEngine engine = new FolderEngine(root);
            string path = Path.Combine(root, "a.txt");
            File.WriteAllText(path, "content");
            byte[] remoteId = Encoding.UTF8.GetBytes("remote-a");
            Assert.False(PlaceholderItem.IsPlaceholder(path));

            (bool converted, _) = await PlaceholderItem.CreatePlaceholderAsync(path, engine.FileSystemAccessor, FileSystemItemType.File, remoteId);

            Assert.True(converted);
            PlaceholderItem item = engine.Placeholders.GetItem(path);
            Assert.IsType<PlaceholderFile>(item);
            Assert.Equal(PlaceholderState.Placeholder | PlaceholderState.InSync, item.GetState());
            Assert.Equal(remoteId, item.GetRemoteStorageItemId());
            item.SetInSync(false);
            Assert.False(item.GetInSync());
            // The state follows the file across a rename, as it does on Windows.
            string renamed = Path.Combine(root, "b.txt");
            File.Move(path, renamed);
            Assert.Equal(remoteId, engine.Placeholders.GetItem(renamed).GetRemoteStorageItemId());
        }
    }
}

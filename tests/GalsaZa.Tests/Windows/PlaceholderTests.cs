using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;
using VirtualDrive;
using Xunit;

namespace GalsaZa.Tests.Windows
{
    public class PlaceholderTests : VirtualDriveTest
    {
        [Fact]
        public async Task ConvertedFileIsAnInSyncPlaceholderHoldingItsRemoteId()
        {
            VirtualEngine engine = Engine;
            string root = UserRoot;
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

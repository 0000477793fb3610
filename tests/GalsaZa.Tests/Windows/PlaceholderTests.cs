using System.IO;
using System.Text;
using System.Threading.Tasks;
using App.Interop;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;
using Xunit;

namespace GalsaZa.Tests.Windows
{
    public class PlaceholderTests : VirtualDriveTest
    {
        [Fact]
        public async Task ConvertedFileIsAnInSyncPlaceholderHoldingItsRemoteId()
        {
            string path = Local("a.txt");
            File.WriteAllText(path, "content");
            byte[] remoteId = Encoding.UTF8.GetBytes("remote-a");
            Assert.False(PlaceholderItem.IsPlaceholder(path));

            (bool converted, _) = await PlaceholderItem.CreatePlaceholderAsync(path, Engine.FileSystemAccessor, FileSystemItemType.File, remoteId);

            Assert.True(converted);
            PlaceholderItem item = Engine.Placeholders.GetItem(path);
            Assert.IsType<PlaceholderFile>(item);
            Assert.Equal(PlaceholderState.Placeholder | PlaceholderState.InSync, item.GetState());
            Assert.Equal(remoteId, item.GetRemoteStorageItemId());
            item.SetInSync(false);
            Assert.False(item.GetInSync());
            // The state follows the file across a rename, as it does on Windows.
            string renamed = Local("b.txt");
            File.Move(path, renamed);
            Assert.Equal(remoteId, Engine.Placeholders.GetItem(renamed).GetRemoteStorageItemId());
        }

        [Fact]
        public async Task ListedItemsAnswerThePlaceholderApi()
        {
            await StartListedAsync("docs/", "docs/b.txt", "a.txt");
            await CloudFilesHost.OpenFolderAsync(Path.Combine(UserRoot, "docs"));
            string file = Path.Combine(UserRoot, "a.txt");
            string inner = Path.Combine(UserRoot, "docs", "b.txt");

            Assert.IsType<PlaceholderFolder>(Engine.Placeholders.GetItem(Path.Combine(UserRoot, "docs")));
            Assert.Equal(Path.Combine(RemoteRoot, "docs"), Encoding.UTF8.GetString(Engine.Placeholders.GetFolder(Path.Combine(UserRoot, "docs")).GetRemoteStorageItemId()));
            Assert.Equal(RemoteRoot, Encoding.UTF8.GetString(Engine.Placeholders.GetRootItem().GetRemoteStorageItemId()));
            PlaceholderFile placeholder = Engine.Placeholders.GetFile(file);
            Assert.True(placeholder.GetInSync());
            placeholder.SetInSync(false);
            Assert.Equal(PlaceholderState.Placeholder, placeholder.GetState());
            placeholder.SetRemoteStorageItemId(Encoding.UTF8.GetBytes("moved"));
            Assert.Equal("moved", Encoding.UTF8.GetString(Engine.Placeholders.GetItem(file).GetRemoteStorageItemId()));
        }

        [Fact]
        public async Task AnItemCountsAsPinnedInAFolderThatIsListedOrPinnedButNotInOneNeverListed()
        {
            await StartListedAsync("listed/", "listed/a.txt", "never/", "never/b.txt", "pinned/");
            await CloudFilesHost.OpenFolderAsync(Local("listed"));
            CloudFilesHost.SetPinState(Local("listed"), false);
            CloudFilesHost.SetPinState(Local("pinned"), true);

            // The root is not asked; a folder counts when its children are on the disk or it is pinned.
            Assert.False(Engine.Placeholders.IsPinned(Local("a.txt")));
            Assert.False(Engine.Placeholders.IsPinned(Local("never")));
            Assert.True(Engine.Placeholders.IsPinned(Local("pinned")));
            Assert.True(Engine.Placeholders.IsPinned(Local("listed/a.txt")));
        }
    }
}

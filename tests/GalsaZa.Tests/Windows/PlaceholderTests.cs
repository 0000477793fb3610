using System.IO;
using System.Text;
using System.Threading.Tasks;
using App.Interop;
using GalsaZa.FileSystem.Windows;
using Xunit;

namespace GalsaZa.Tests.Windows
{
    public class PlaceholderTests : VirtualDriveTest
    {
        [Fact]
        public async Task ListedItemsAnswerThePlaceholderApi()
        {
            await StartListedAsync("listed/", "listed/a.txt", "never/", "pinned/");
            await CloudFilesHost.OpenFolderAsync(Local("listed"));
            CloudFilesHost.SetPinState(Local("listed"), false);
            CloudFilesHost.SetPinState(Local("pinned"), true);

            PlaceholderItem item = Engine.Placeholders.GetItem(Local("listed/a.txt"));
            Assert.IsType<PlaceholderFile>(item);
            Assert.Equal(PlaceholderState.Placeholder | PlaceholderState.InSync, item.GetState());
            Assert.Equal(Path.Combine(RemoteRoot, "listed/a.txt"), Encoding.UTF8.GetString(item.GetRemoteStorageItemId()));
            // A folder counts as pinned when its children are on the disk or it is pinned, not when it was never listed.
            Assert.False(Engine.Placeholders.IsPinned(Local("never")));
            Assert.True(Engine.Placeholders.IsPinned(Local("pinned")));
            Assert.True(Engine.Placeholders.IsPinned(Local("listed/a.txt")));
        }
    }
}

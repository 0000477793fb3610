using System.Text;
using System.Threading.Tasks;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;

namespace VirtualDrive
{
    /// <summary>
    /// The application's engine: its remote storage is a local folder. An item's remote storage id
    /// is its full path in that folder.
    /// </summary>
    public class VirtualEngine : EngineWindows
    {
        /// <summary>The folder that plays the remote storage.</summary>
        public string RemoteStorageRootPath { get; }

        public VirtualEngine(string license, string userFileSystemRootPath, string remoteStorageRootPath)
            : base(license, null, userFileSystemRootPath)
        {
            RemoteStorageRootPath = System.IO.Path.GetFullPath(remoteStorageRootPath);
            SetRemoteStorageRootItemId(VirtualFileSystemItem.GetId(RemoteStorageRootPath));
        }

        /// <inheritdoc />
        public override async Task<IFileSystemItem> GetFileSystemItemAsync(byte[] itemId, FileSystemItemType itemType, IContext context, ILogger logger = null)
        {
            string remotePath = itemId == null ? RemoteStorageRootPath : Encoding.UTF8.GetString(itemId);
            return itemType == FileSystemItemType.File ? new VirtualFile(remotePath) : new VirtualFolder(remotePath);
        }
    }
}

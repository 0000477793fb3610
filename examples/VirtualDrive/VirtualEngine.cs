using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Synchronization;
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

        /// <summary>
        /// The changes of the remote storage in the order they were made, as its server would log
        /// them. A sync token is the number of changes already read.
        /// </summary>
        public List<ChangedItem> ChangeLog { get; } = new List<ChangedItem>();

        public VirtualEngine(string license, string licenseDomain, string userFileSystemRootPath, string remoteStorageRootPath)
            : base(license, licenseDomain, userFileSystemRootPath)
        {
            RemoteStorageRootPath = System.IO.Path.GetFullPath(remoteStorageRootPath);
            SetRemoteStorageRootItemId(VirtualFileSystemItem.GetId(RemoteStorageRootPath));
        }

        /// <inheritdoc />
        public override async Task<IFileSystemItem> GetFileSystemItemAsync(byte[] itemId, FileSystemItemType itemType, IContext context, ILogger logger = null)
        {
            string remotePath = itemId == null ? RemoteStorageRootPath : Encoding.UTF8.GetString(itemId);
            return itemType == FileSystemItemType.File ? new VirtualFile(remotePath) : new VirtualFolder(remotePath) { ChangeLog = ChangeLog };
        }
    }
}

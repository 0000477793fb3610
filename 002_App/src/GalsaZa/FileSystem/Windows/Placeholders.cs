using System;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using GalsaZa.FileSystem.Windows.Rpc.Generated;
using App.Storage;

namespace GalsaZa.FileSystem.Windows
{
    /// <summary>
    /// Placeholders and file system items manipulation on Windows.
    /// </summary>
    public class Placeholders
    {
        private const int FILE_ATTRIBUTE_PINNED = 0x80000;

        private readonly EngineWindows engine;
        private readonly IRemoteStorage storage;
        private string virtualDrive;

        internal Placeholders(EngineWindows engine, IRemoteStorage storage, string virtualDrive)
        {
            this.engine = engine;
            this.storage = storage ?? throw new ArgumentNullException(nameof(storage));
            // Rejects null, empty or whitespace drive paths. IsPinned relies on this root path to
            // know where to stop walking up.
            this.virtualDrive = !string.IsNullOrWhiteSpace(virtualDrive) ? virtualDrive : throw new ArgumentNullException(nameof(virtualDrive));
        }

        /// <summary>
        /// Gets the root placeholder folder.
        /// </summary>
        public PlaceholderFolder GetRootItem()
        {
            // The root is always requested as a folder, and the cast yields null if the created
            // item is not a PlaceholderFolder.
            return PlaceholderItem.CreateItem(engine, this.virtualDrive, FileSystemItemType.Folder, storage) as PlaceholderFolder;
        }

        /// <summary>
        /// Gets the placeholder by path.
        /// </summary>
        /// <param name="userFileSystemPath">User File System path.</param>
        /// <returns>Returns instance of <see cref="PlaceholderItem"/> or <c>null</c> if the placeholder does not exist.</returns>
        public PlaceholderItem GetItem(string userFileSystemPath)
        {
            return PlaceholderItem.CreateForPath(engine, userFileSystemPath, storage);
        }

        internal PlaceholderItem GetItemOfType(string path, FileSystemItemType itemType)
        {
            return PlaceholderItem.CreateItem(engine, path, itemType, storage);
        }

        /// <summary>
        /// Gets the folder placeholder by path.
        /// </summary>
        /// <param name="userFileSystemPath">User File System path.</param>
        /// <returns>Returns instance of <see cref="PlaceholderFolder"/> or <c>null</c> if the placeholder does not exist.</returns>
        public PlaceholderFolder GetFolder(string userFileSystemPath)
        {
            return this.GetItemOfType(userFileSystemPath, FileSystemItemType.Folder) as PlaceholderFolder;
        }

        /// <summary>
        /// Gets the file placeholder by path.
        /// </summary>
        /// <param name="userFileSystemPath">User File System path.</param>
        /// <returns>Returns instance of <see cref="PlaceholderFile"/> or <c>null</c> if the placeholder does not exist.</returns>
        public PlaceholderFile GetFile(string userFileSystemPath)
        {
            return this.GetItemOfType(userFileSystemPath, FileSystemItemType.File) as PlaceholderFile;
        }

        public bool TryGetItem(string userFileSystemPath, out PlaceholderItem placeholder)
        {
            return PlaceholderItem.TryCreateForPath(engine, userFileSystemPath, storage, out placeholder);
        }

        public async Task<PlaceholderItem> FindByRemoteStorageIdAsync(byte[] remoteStorageItemId)
        {
            string physicalPath = await FindPathByRemoteStorageIdAsync(remoteStorageItemId);

            // An empty or null path means the lookup failed, and null is returned instead of an
            // item.
            return !string.IsNullOrEmpty(physicalPath) ? GetItem(physicalPath) : null;
        }

        public bool TryFindByRemoteStorageId(byte[] remoteStorageItemId, out PlaceholderItem placeholder)
        {
            // The return value is ignored, so driveId stays null when the root has no remote
            // identifier. ResolvePathAsync then skips the root comparison.
            GetRootItem().TryGetRemoteStorageItemId(out byte[] driveId);

            // Blocks on the async lookup so that this method can keep the synchronous Try pattern.
            string physicalPath = ResolvePathAsync(remoteStorageItemId, driveId).Result;

            if (!string.IsNullOrEmpty(physicalPath))
            {
                return TryGetItem(physicalPath, out placeholder);
            }
            else
            {
                placeholder = null;
                return false;
            }
        }

        /// <summary>
        /// Searches placeholder by FileId.
        /// </summary>
        /// <param name="remoteStorageItemId">FileId.</param>
        /// <returns>User File System path.</returns>
        public async Task<string> FindPathByRemoteStorageIdAsync(byte[] remoteStorageItemId)
        {
            GetRootItem().TryGetRemoteStorageItemId(out byte[] driveId);

            return await ResolvePathAsync(remoteStorageItemId, driveId);
        }

        /// <summary>
        /// Searches item in the User File System, returns path as a string. It does not require file system enumeration.
        /// </summary>
        /// <param name="remoteStorageItemId">FileId.</param>
        /// <param name="driveId">Remote storage ID of the virtual drive root.</param>
        /// <returns>Path to the placeholder or <c>null</c> if not found.</returns>
        internal async Task<string> ResolvePathAsync(byte[] remoteStorageItemId, byte[] driveId)
        {
            // When the identifier equals the root's own identifier, the drive path is returned
            // without a lookup. If the root has no identifier, driveId is null and this shortcut
            // is skipped. A null identifier matches nothing, so it is reported as not found.
            if (driveId != null && remoteStorageItemId?.SequenceEqual(driveId) == true)
            {
                return virtualDrive;
            }

            if (storage.Changes.ResolvePathOnDrive(this.engine, remoteStorageItemId, out string path))
            {
                return path;
            }

            return null; // Not found.
        }

        /// <summary>
        /// Gets whether a placeholder is pinned.
        /// </summary>
        /// <param name="userFileSystemPath">File/Folder path.</param>
        /// <returns>Returns <c>true</c> if placeholder is pinned, otherwise <c>false</c>. It may return <c>true</c> if the parent folder is pinned.</returns>
        public bool IsPinned(string userFileSystemPath)
        {
            bool isPinned = false;
            // Walks up from the given path toward the drive root, so an item counts as pinned when
            // it or any ancestor below the root qualifies. The root itself is never tested, and
            // the loop ends once the path is no longer longer than the root with its trailing
            // separator removed.
            while (virtualDrive.TrimEnd(Path.DirectorySeparatorChar).Length < userFileSystemPath.Length)
            {
                // A folder qualifies when it is not marked offline, or when it carries the pinned
                // attribute bit. A file path always yields false here, because only
                // Directory.Exists is checked, so a file is judged by its parent folders alone.
                // The attributes are read through the engine's file API, which reports both bits.
                isPinned = Directory.Exists(userFileSystemPath) && WindowsFileSystemItem.TryGetAttributes(userFileSystemPath, out FileAttributes? attributes)
                    && ((attributes & FileAttributes.Offline) == 0 || ((int)attributes & FILE_ATTRIBUTE_PINNED) != 0);
                if (isPinned)
                {
                    break;
                }

                // Moves to the parent folder. For "X:\Drive\A\b.txt" the next candidates are
                // "X:\Drive\A" and then "X:\Drive", which is where the loop stops.
                userFileSystemPath = Path.GetDirectoryName(userFileSystemPath);
            }

            return isPinned;
        }
    }
}

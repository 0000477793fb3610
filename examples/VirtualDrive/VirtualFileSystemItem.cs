using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;

namespace VirtualDrive
{
    /// <summary>A file or folder of the remote storage folder.</summary>
    public abstract class VirtualFileSystemItem : IFileSystemItemWindows, ILock
    {
        /// <summary>Lock modes of the remote items, by path.</summary>
        private static readonly ConcurrentDictionary<string, LockMode> locks = new ConcurrentDictionary<string, LockMode>();

        /// <summary>Path of the item in the remote storage folder.</summary>
        public string RemotePath { get; private set; }

        protected VirtualFileSystemItem(string remotePath) => RemotePath = remotePath;

        /// <summary>The remote storage id of a path: the path itself.</summary>
        public static byte[] GetId(string remotePath) => Encoding.UTF8.GetBytes(remotePath);

        /// <summary>The metadata of a remote file or folder.</summary>
        public static IMetadata GetMetadata(FileSystemInfo info)
        {
            IMetadata metadata = info is FileInfo file ? new FileMetadata { Length = file.Length } : new FolderMetadata();
            metadata.Name = info.Name;
            metadata.RemoteStorageItemId = GetId(info.FullName);
            metadata.RemoteStorageParentItemId = GetId(Path.GetDirectoryName(info.FullName));
            metadata.Attributes = info.Attributes;
            metadata.CreationTime = info.CreationTimeUtc;
            metadata.LastWriteTime = info.LastWriteTimeUtc;
            metadata.LastAccessTime = info.LastAccessTimeUtc;
            metadata.ChangeTime = info.LastWriteTimeUtc;
            return metadata;
        }

        /// <summary>Sets the times of the remote item from the metadata.</summary>
        protected static void SetTimes(FileSystemInfo info, IMetadata metadata)
        {
            if (metadata.CreationTime.HasValue) info.CreationTimeUtc = metadata.CreationTime.Value.UtcDateTime;
            if (metadata.LastWriteTime.HasValue) info.LastWriteTimeUtc = metadata.LastWriteTime.Value.UtcDateTime;
        }

        protected abstract FileSystemInfo Info { get; }

        public async Task DeleteAsync(IOperationContext operationContext, IResultContextBase resultContext, CancellationToken cancellationToken = default)
        {
            if (Info is DirectoryInfo folder) folder.Delete(true); else Info.Delete();
        }

        public async Task<IMetadata> GetMetadataAsync(IOperationContext operationContext, IResultContextBase resultContext, CancellationToken cancellationToken = default)
        {
            return Info.Exists ? GetMetadata(Info) : null;
        }

        public async Task MoveToAsync(string targetUserFileSystemPath, byte[] targetParentItemId, IOperationContext operationContext, IResultContextBase resultContext, CancellationToken cancellationToken = default)
        {
            string target = Path.Combine(Encoding.UTF8.GetString(targetParentItemId), Path.GetFileName(targetUserFileSystemPath));
            if (Info is DirectoryInfo) Directory.Move(RemotePath, target); else File.Move(RemotePath, target);
            RemotePath = target;
        }

        public async Task DeleteCompletionAsync(IOperationContext operationContext, IInSyncResultContext resultContext, CancellationToken cancellationToken = default)
        {
        }

        public async Task MoveToCompletionAsync(string targetUserFileSystemPath, byte[] targetFolderRemoteStorageItemId, IOperationContext operationContext, IInSyncResultContext resultContext, CancellationToken cancellationToken = default)
        {
        }

        public async Task LockAsync(LockMode lockMode, IOperationContext operationContext, CancellationToken cancellationToken = default)
        {
            locks[RemotePath] = lockMode;
        }

        public async Task<LockMode> GetLockModeAsync(IOperationContext operationContext, CancellationToken cancellationToken = default)
        {
            return locks.TryGetValue(RemotePath, out LockMode mode) ? mode : LockMode.None;
        }

        public async Task UnlockAsync(IOperationContext operationContext, CancellationToken cancellationToken = default)
        {
            locks.TryRemove(RemotePath, out _);
        }
    }
}

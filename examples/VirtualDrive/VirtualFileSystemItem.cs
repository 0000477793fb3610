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

        /// <summary>
        /// Where the remote items that were moved went, by their path before the move. An item keeps
        /// its remote storage id (its first path) when it is moved, so that it is found under it.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> moves = new ConcurrentDictionary<string, string>();

        /// <summary>Path of the item in the remote storage folder.</summary>
        public string RemotePath { get; private set; }

        protected VirtualFileSystemItem(string remotePath) => RemotePath = Resolve(remotePath);

        /// <summary>The current path of a remote item (or of an item in a folder) that was moved.</summary>
        private static string Resolve(string path)
        {
            foreach (var move in moves)
            {
                if (path == move.Key || path.StartsWith(move.Key + Path.DirectorySeparatorChar))
                {
                    return Resolve(move.Value + path.Substring(move.Key.Length));
                }
            }
            return path;
        }

        /// <summary>A new item at a path takes it over from an item that was moved away from it.</summary>
        protected static string Created(string path)
        {
            moves.TryRemove(path, out _);
            return path;
        }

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
            string target = Path.Combine(Resolve(Encoding.UTF8.GetString(targetParentItemId)), Path.GetFileName(targetUserFileSystemPath));
            if (target == RemotePath) return;
            if (Info is DirectoryInfo) Directory.Move(RemotePath, target); else File.Move(RemotePath, target);
            moves.TryRemove(target, out _);
            moves[RemotePath] = target;
            RemotePath = target;
        }

        /// <summary>Deletes the remote item if it is still there (a delete found after the engine was stopped).</summary>
        public async Task DeleteCompletionAsync(IOperationContext operationContext, IInSyncResultContext resultContext, CancellationToken cancellationToken = default)
        {
            if (Info.Exists) await DeleteAsync(operationContext, resultContext, cancellationToken);
            resultContext.SetInSync = true;
        }

        /// <summary>Moves the remote item if it was not moved yet (a move found after the engine was stopped).</summary>
        public async Task MoveToCompletionAsync(string targetUserFileSystemPath, byte[] targetFolderRemoteStorageItemId, IOperationContext operationContext, IInSyncResultContext resultContext, CancellationToken cancellationToken = default)
        {
            await MoveToAsync(targetUserFileSystemPath, targetFolderRemoteStorageItemId, operationContext, resultContext, cancellationToken);
            resultContext.SetInSync = true;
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

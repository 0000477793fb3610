using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Synchronization;
using GalsaZa.FileSystem.Windows;

namespace VirtualDrive
{
    /// <summary>A folder of the remote storage folder.</summary>
    public class VirtualFolder : VirtualFileSystemItem, IFolder, ISynchronizationCollection
    {
        public VirtualFolder(string remotePath) : base(remotePath) { }

        protected override FileSystemInfo Info => new DirectoryInfo(RemotePath);

        /// <summary>The change log of the remote storage.</summary>
        public List<ChangedItem> ChangeLog { get; set; } = new List<ChangedItem>();

        /// <summary>The changes after a sync token (a position in the change log), with the new token.</summary>
        public async Task<IChanges> GetChangesAsync(string syncToken, bool deep, long? limit, CancellationToken cancellationToken = default)
        {
            Changes changes = new Changes { NewSyncToken = ChangeLog.Count.ToString() };
            changes.AddRange(ChangeLog.Skip(string.IsNullOrEmpty(syncToken) ? 0 : int.Parse(syncToken)));
            return changes;
        }

        /// <summary>Returns the children of the remote folder.</summary>
        public virtual async Task GetChildrenAsync(string pattern, IOperationContext operationContext, IFolderListingResultContext resultContext, CancellationToken cancellationToken = default)
        {
            IMetadata[] children = new DirectoryInfo(RemotePath).EnumerateFileSystemInfos(pattern).Select(GetMetadata).ToArray();
            await resultContext.ReturnChildrenAsync(children, children.Length, true, cancellationToken);
        }

        public async Task<IMetadata> CreateFileAsync(IFileMetadata fileMetadata, Stream content, IOperationContext operationContext, IInSyncResultContext inSyncResultContext, CancellationToken cancellationToken = default)
        {
            VirtualFile file = new VirtualFile(Created(Path.Combine(RemotePath, fileMetadata.Name)));
            File.Create(file.RemotePath).Dispose();
            return await file.WriteAsync(fileMetadata, content, operationContext, inSyncResultContext, cancellationToken);
        }

        public async Task<IMetadata> CreateFolderAsync(IFolderMetadata folderMetadata, IOperationContext operationContext, IInSyncResultContext inSyncResultContext, CancellationToken cancellationToken = default)
        {
            VirtualFolder folder = new VirtualFolder(Created(Path.Combine(RemotePath, folderMetadata.Name)));
            Directory.CreateDirectory(folder.RemotePath);
            return await folder.WriteAsync(folderMetadata, operationContext, inSyncResultContext, cancellationToken);
        }

        /// <summary>Writes the times of the folder.</summary>
        public async Task<IMetadata> WriteAsync(IFolderMetadata folderMetadata, IOperationContext operationContext, IInSyncResultContext inSyncResultContext, CancellationToken cancellationToken = default)
        {
            SetTimes(Info, folderMetadata);
            inSyncResultContext.SetInSync = true;
            return GetMetadata(Info);
        }
    }
}

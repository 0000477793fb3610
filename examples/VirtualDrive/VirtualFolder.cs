using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;

namespace VirtualDrive
{
    /// <summary>A folder of the remote storage folder.</summary>
    public class VirtualFolder : VirtualFileSystemItem, IFolder
    {
        public VirtualFolder(string remotePath) : base(remotePath) { }

        protected override FileSystemInfo Info => new DirectoryInfo(RemotePath);

        /// <summary>Returns the children of the remote folder.</summary>
        public async Task GetChildrenAsync(string pattern, IOperationContext operationContext, IFolderListingResultContext resultContext, CancellationToken cancellationToken = default)
        {
            IMetadata[] children = new DirectoryInfo(RemotePath).EnumerateFileSystemInfos(pattern).Select(GetMetadata).ToArray();
            await resultContext.ReturnChildrenAsync(children, children.Length, true, cancellationToken);
        }

        public async Task<IMetadata> CreateFileAsync(IFileMetadata fileMetadata, Stream content, IOperationContext operationContext, IInSyncResultContext inSyncResultContext, CancellationToken cancellationToken = default)
        {
            VirtualFile file = new VirtualFile(Path.Combine(RemotePath, fileMetadata.Name));
            File.Create(file.RemotePath).Dispose();
            return await file.WriteAsync(fileMetadata, content, operationContext, inSyncResultContext, cancellationToken);
        }

        public async Task<IMetadata> CreateFolderAsync(IFolderMetadata folderMetadata, IOperationContext operationContext, IInSyncResultContext inSyncResultContext, CancellationToken cancellationToken = default)
        {
            VirtualFolder folder = new VirtualFolder(Path.Combine(RemotePath, folderMetadata.Name));
            Directory.CreateDirectory(folder.RemotePath);
            return await folder.WriteAsync(folderMetadata, operationContext, inSyncResultContext, cancellationToken);
        }

        /// <summary>Writes the times of the folder.</summary>
        public async Task<IMetadata> WriteAsync(IFolderMetadata folderMetadata, IOperationContext operationContext, IInSyncResultContext inSyncResultContext, CancellationToken cancellationToken = default)
        {
            SetTimes(Info, folderMetadata);
            return GetMetadata(Info);
        }
    }
}

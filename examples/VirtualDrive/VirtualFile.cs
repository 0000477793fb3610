using System.IO;
using System.Threading;
using System.Threading.Tasks;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;

namespace VirtualDrive
{
    /// <summary>A file of the remote storage folder.</summary>
    public class VirtualFile : VirtualFileSystemItem, IFile
    {
        public VirtualFile(string remotePath) : base(remotePath) { }

        protected override FileSystemInfo Info => new FileInfo(RemotePath);

        /// <summary>Writes the content (when given) and the times of the file.</summary>
        public async Task<IMetadata> WriteAsync(IFileMetadata fileMetadata, Stream content, IOperationContext operationContext, IInSyncResultContext inSyncResultContext, CancellationToken cancellationToken = default)
        {
            if (content != null)
            {
                using (FileStream stream = File.Create(RemotePath))
                {
                    await content.CopyToAsync(stream, cancellationToken);
                }
            }
            SetTimes(Info, fileMetadata);
            inSyncResultContext.SetInSync = true;
            return GetMetadata(Info);
        }

        /// <summary>Copies a range of the file's content.</summary>
        public async Task ReadAsync(Stream output, long offset, long length, IOperationContext operationContext, CancellationToken cancellationToken = default)
        {
            using (FileStream stream = File.OpenRead(RemotePath))
            {
                stream.Position = offset;
                byte[] buffer = new byte[length];
                int read = await stream.ReadAtLeastAsync(buffer, buffer.Length, false, cancellationToken);
                await output.WriteAsync(buffer, 0, read, cancellationToken);
            }
        }
    }
}

using System.IO;
using System.Threading;
using System.Threading.Tasks;
using App.Reflection;
using Microsoft.Win32.SafeHandles;
using ErrorInfo = WindowsApi.ErrorInfo;

namespace GalsaZa.FileSystem.Windows
{
    /// <summary>A placeholder file.</summary>
    public class PlaceholderFile : PlaceholderItem
    {
        private const FileAttributes FileAttributeUnpinned = (FileAttributes)0x100000;

        private ICustomData properties;

        internal PlaceholderFile(EngineWindows engine, string path, IRemoteStorage remoteStorage)
            : base(engine, path, remoteStorage)
        {
        }

        /// <inheritdoc />
        public override ICustomData Properties => properties ??= new PlaceholderCustomData(RemoteStorage, this, Engine.Logger);

        /// <summary>Reads the data sizes of the placeholder file behind a handle.</summary>
        internal static bool GetPlaceholder(SafeFileHandle handle, out FileDataSizeInfo sizeInfo, out ErrorInfo hr)
        {
            hr = App.Interop.PlaceholderNative.GetStandardInfo(handle, out sizeInfo);
            return hr.Succeeded();
        }

        /// <summary>Reads the data sizes of the placeholder file at a path.</summary>
        internal static bool GetPlaceholder(string path, out FileDataSizeInfo sizeInfo, out ErrorInfo hr)
        {
            using (SafeFileHandle handle = WindowsFileSystemItem.OpenHandle(path, FileApi.AccessSettings.ReadAttributes, FileMode.Open, FileShare.Delete | FileShare.Read | FileShare.Write, out hr))
            {
                if (handle.IsInvalid)
                {
                    sizeInfo = default;
                    return false;
                }
                return GetPlaceholder(handle, out sizeInfo, out hr);
            }
        }

        /// <summary>The data sizes of this placeholder file; throws on failure.</summary>
        internal FileDataSizeInfo GetPlaceholderInfo()
        {
            if (!GetPlaceholder(Path, out FileDataSizeInfo sizeInfo, out ErrorInfo hr))
            {
                hr.ThrowIfFailed(null);
            }
            return sizeInfo;
        }

        /// <summary>Brings a range of the file's content onto the disk.</summary>
        internal static bool TryHydrate(string path, long offset, long length, out ErrorInfo hr, FileShare share)
        {
            hr = CldApi.CfHydratePlaceholder(path, offset, length);
            return hr.Succeeded();
        }

        /// <summary>Frees a range of the file's content on the disk, keeping the placeholder.</summary>
        internal static bool TryDehydrate(string path, long offset, long length, out ErrorInfo hr, FileShare share)
        {
            hr = CldApi.CfDehydratePlaceholder(path, offset, length);
            return hr.Succeeded();
        }

        /// <summary>Whether the file is unpinned but its content is on the disk.</summary>
        internal bool TryDehydrationRequired(out bool? dehydrationRequired)
        {
            dehydrationRequired = null;
            if (!WindowsFileSystemItem.TryGetAttributes(Path, out FileAttributes? attributes))
            {
                return false;
            }
            dehydrationRequired = (attributes.Value & FileAttributeUnpinned) != 0 && (attributes.Value & FileAttributes.Offline) == 0;
            return true;
        }

        /// <summary>Whether the remote content differs from the content this placeholder was made from.</summary>
        internal bool IsContentChanged(string contentETag)
        {
            return contentETag != null && contentETag != Properties.GetContentETag();
        }

        /// <inheritdoc />
        internal override async Task<(bool, bool?, ErrorInfo)> GetSyncStateAsync()
        {
            return GetCreateState();
        }

        /// <inheritdoc />
        public override async Task<OperationResult> TrySetMetadataAsync(OperationSource source, IMetadata fileSystemItemMetadata, bool contentModified, bool metadataModified, ILogger logger = null, CancellationToken cancellationToken = default)
        {
            OperationResult result = SetMetadata(fileSystemItemMetadata, metadataModified);
            if (result.IsSuccess && contentModified && !TryDehydrate(Path, 0, -1, out ErrorInfo hr, FileShare.Delete))
            {
                return FailedOperationResult.Create(hr, 0, null, OperationStatus.Failed);
            }
            return result;
        }

        /// <inheritdoc />
        internal override async Task<OperationResult> DeleteLocalAsync(CancellationToken cancellationToken = default)
        {
            ulong parentId = ParentIdResolver.GetFileId(System.IO.Path.GetDirectoryName(Path));
            File.Delete(Path);
            // The store forgets the file, or the outgoing sync would take it for a local delete.
            await Engine.FileSystemAccessor.DeleteEntryDataAsync(parentId, System.IO.Path.GetFileName(Path), cancellationToken);
            return OperationResult.Success(1);
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using App.Reflection;
using ErrorInfo = WindowsApi.ErrorInfo;

namespace GalsaZa.FileSystem.Windows
{
    /// <summary>A placeholder folder.</summary>
    public class PlaceholderFolder : PlaceholderItem
    {
        private ICustomData properties;

        internal PlaceholderFolder(EngineWindows engine, string path, IRemoteStorage remoteStorage)
            : base(engine, path, remoteStorage)
        {
        }

        /// <inheritdoc />
        public override ICustomData Properties => properties ??= new PlaceholderCustomData(RemoteStorage, this, Engine.Logger);

        /// <summary>
        /// Builds what the operating system needs to create placeholders for the children of a
        /// folder: the create infos, the pinned identities they point to (free them with
        /// <see cref="FreeMarshaledArray"/>) and the identities themselves.
        /// </summary>
        internal static async Task<(CldApi.CreatePlaceholderInfo[], GCHandle[], byte[][])> GetChildrenInfoAsync(bool useRemoteStorage, ulong parentId, IMetadata[] children)
        {
            CldApi.CreatePlaceholderInfo[] infos = new CldApi.CreatePlaceholderInfo[children.Length];
            GCHandle[] handles = new GCHandle[children.Length];
            byte[][] identities = new byte[children.Length][];
            try
            {
                for (int i = 0; i < children.Length; i++)
                {
                    (infos[i], handles[i], identities[i]) = await BuildNativeMetadataAsync(useRemoteStorage, parentId, children[i]);
                }
            }
            catch
            {
                FreeMarshaledArray(handles, null);
                throw;
            }
            return (infos, handles, identities);
        }

        /// <summary>Frees the pinned identities of <see cref="GetChildrenInfoAsync"/>.</summary>
        internal static void FreeMarshaledArray(GCHandle[] handles, ILogger logger)
        {
            if (handles == null) return;
            foreach (GCHandle handle in handles.Where(handle => handle.IsAllocated))
            {
                handle.Free();
            }
        }

        /// <summary>Creates placeholders for remote items in this folder.</summary>
        internal async Task<OperationResult> CreatePlaceholdersAsync(IMetadata[] children, byte[] remoteStorageItemId)
        {
            ulong folderId = ParentIdResolver.GetFileId(Path);
            (CldApi.CreatePlaceholderInfo[] infos, GCHandle[] handles, byte[][] identities) = await GetChildrenInfoAsync(RemoteStorage.IsActive, folderId, children);
            try
            {
                ErrorInfo hr = CldApi.CfCreatePlaceholders(Path, infos, (uint)infos.Length, out uint created);
                if (hr.Failed())
                {
                    return FailedOperationResult.Create(hr, created, null, OperationStatus.Failed);
                }
                // The store keeps the new items, so they are found by their remote ids.
                await Engine.FileSystemAccessor.WriteChildrenAsync(Path, folderId, null, children, identities, default);
                return OperationResult.Success(created);
            }
            finally
            {
                FreeMarshaledArray(handles, null);
            }
        }

        /// <inheritdoc />
        internal override async Task<(bool, bool?, ErrorInfo)> GetSyncStateAsync()
        {
            return GetCreateState();
        }

        /// <inheritdoc />
        public override async Task<OperationResult> TrySetMetadataAsync(OperationSource source, IMetadata fileSystemItemMetadata, bool contentModified, bool metadataModified, ILogger logger = null, CancellationToken cancellationToken = default)
        {
            return SetMetadata(fileSystemItemMetadata, metadataModified);
        }

        /// <inheritdoc />
        internal override async Task<OperationResult> DeleteLocalAsync(CancellationToken cancellationToken = default)
        {
            // A folder holding an item with changes not yet sent is kept.
            foreach (string entry in Directory.EnumerateFileSystemEntries(Path, "*", SearchOption.AllDirectories))
            {
                if (!TryGetInSyncByPath(entry, out bool? inSync, out _) || inSync != true)
                {
                    return new OperationResult(OperationStatus.Conflict);
                }
            }
            ulong id = ParentIdResolver.GetFileId(Path);
            Directory.Delete(Path, true);
            // The store forgets the folder, or the outgoing sync would take it for a local delete.
            await Engine.FileSystemAccessor.RemoveEntryAsync(id, cancellationToken);
            return OperationResult.Success(1);
        }
    }
}

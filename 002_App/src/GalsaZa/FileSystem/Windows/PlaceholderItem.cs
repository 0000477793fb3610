using App.Interop;
using NativeHandle = Handles.NativeHandle;
using NativePointer = Native.NativePointer;
using App.Reflection;
using App.Storage;
using Localization;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using ErrorInfo = WindowsApi.ErrorInfo;

namespace GalsaZa.FileSystem.Windows
{
    /// <summary>
    /// Base class for placeholders.
    /// </summary>
    public abstract class PlaceholderItem
    {
        /// <summary>
        /// Virtual drive engine for this placeholder.
        /// </summary>
        public readonly EngineWindows Engine;

        /// <summary>
        /// Path to file or folder.
        /// </summary>
        public readonly string Path;

        /// <summary>
        /// Cached identifier of the parent folder.
        /// </summary>
        private ulong? parentId;

        /// <summary>
        /// Returns the custom data.
        /// </summary>
        /// <returns>Returns the custom data, see <see cref="GalsaZa.FileSystem.ICustomData"/>.</returns>
        public abstract ICustomData Properties { get; }

        /// <summary>
        /// Determines if the item is out of sync with the data stored for it.
        /// </summary>
        internal abstract Task<(bool, bool?, ErrorInfo)> GetSyncStateAsync();

        /// <summary>
        /// Updates metadata of the placeholder.
        /// </summary>
        /// <param name="source">Operation source.</param>
        /// <param name="fileSystemItemMetadata">New file or folder metadata.</param>
        /// <param name="contentModified">Specify <b>true</b> if new content was set, <b>false</b> otherwise.</param>
        /// <param name="metadataModified">Specify <b>true</b> if metadata was changed, <b>false</b> otherwise.</param>
        /// <param name="logger"> <see cref="ILogger"/> interface for logging.</param>
        /// <param name="cancellationToken">Optional <see cref="System.Threading.CancellationToken"/> to cancel the operation.</param>
        /// <returns>Returns the operation result, see <see cref="OperationResult"/>.</returns>
        public abstract Task<OperationResult> TrySetMetadataAsync(OperationSource source, IMetadata fileSystemItemMetadata, bool contentModified, bool metadataModified, ILogger logger = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Deletes the local item, which the remote storage deleted, and the store's record of it.
        /// </summary>
        /// <param name="cancellationToken">Optional <see cref="System.Threading.CancellationToken"/> to cancel the operation.</param>
        internal abstract Task<OperationResult> DeleteLocalAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Get this placeholder type: folder or file.
        /// </summary>
        internal FileSystemItemType GetItemType()
        {
            return (this is PlaceholderFile) ? FileSystemItemType.File : FileSystemItemType.Folder;
        }

        /// <summary>
        /// Storage of remote item data.
        /// </summary>
        internal readonly IRemoteStorage RemoteStorage;

        /// <summary>
        /// Constructs the placeholder.
        /// </summary>
        /// <param name="engine"><see cref="Engine"/>  for this placeholder.</param>
        /// <param name="path">Path to file or folder.</param>
        /// <param name="remoteStorage">Storage of remote item data.</param>
        internal PlaceholderItem(EngineWindows engine, string path, IRemoteStorage remoteStorage)
        {
            this.Engine = engine;
            // A path that is null, empty or only white space is rejected here, so every method
            // that reads Path can assume it holds text.
            this.Path = (string.IsNullOrWhiteSpace(path)) ? throw new ArgumentNullException(StringTable.DecodedText41()) : path;
            // Remote storage is required; many members call IsEnabled on it without a null check.
            this.RemoteStorage = remoteStorage ?? throw new ArgumentNullException(StringTable.DecodedText43());
        }

        /// <summary>
        /// Determines if the parent folder or the name of this item differ from the stored ones.
        /// </summary>
        internal async Task<(bool, bool?, ErrorInfo)> CheckSyncStateAsync()
        {
            // The parent id is looked up first; if the parent cannot be resolved the result is
            // (false, null, hr) and no stored data is read.
            string parentPath = System.IO.Path.GetDirectoryName(Path);
            if (!ParentIdResolver.TryGetFileId(parentPath, out ulong? currentParentId, out ErrorInfo hr))
            {
                return (false, null, hr);
            }

            string name = System.IO.Path.GetFileName(Path);
            ulong? storedParentId = null;
            string storedName = null;
            bool found = false;

            // Files keep their stored parent id and name inside the placeholder file identity,
            // while folders are looked up in remote storage by their own file id.
            if (this is PlaceholderFile)
            {
                if (TryGetRemoteItemInfo(Path, RemoteStorage.IsActive, out RemoteItemInfo itemInfo, out hr))
                {
                    storedParentId = itemInfo.ParentId;
                    storedName = itemInfo.Name;
                    found = true;
                }
            }
            else if (ParentIdResolver.TryGetFileId(Path, out ulong? fileId, out hr))
            {
                (bool, RemoteIdInfo) stored = await RemoteStorage.TryReadEntryAsync(fileId.Value);
                if (stored.Item1)
                {
                    storedParentId = stored.Item2.ParentId;
                    storedName = stored.Item2.Name;
                    found = true;
                }
            }

            if (found)
            {
                // The name is compared ignoring case, so a rename that only changes letter case is
                // not reported as out of sync. A parent id mismatch alone is enough to report a
                // change.
                if (currentParentId != storedParentId || !name.Equals(storedName, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The tuple reads as (stored data found, differs from stored, result code).
                    // The second value is null only when nothing stored was found.
                    return (true, true, hr);
                }
                return (true, false, hr);
            }
            // Nothing stored was found, so whether the item moved is unknown and reported as null.
            return (false, null, hr);
        }

        /// <summary>
        /// Determines if the parent folder or the name of the item differ from the stored ones.
        /// </summary>
        /// <param name="handle">File handle.</param>
        /// <param name="path">Path to file or folder.</param>
        /// <param name="fileSystemItemType">Specifies if the item is a folder or a file.</param>
        /// <param name="remoteStorage">Storage of remote item data.</param>
        static internal async Task<(bool, bool?, ErrorInfo)> CheckSyncStateAtPathAsync(SafeFileHandle handle, string path, FileSystemItemType fileSystemItemType, IRemoteStorage remoteStorage)
        {
            // Same rules as CheckSyncStateAsync, but the file identity and folder id are read
            // through the given handle instead of by path.
            string parentPath = System.IO.Path.GetDirectoryName(path);
            if (!ParentIdResolver.TryGetFileId(parentPath, out ulong? currentParentId, out ErrorInfo hr))
            {
                return (false, null, hr);
            }

            string name = System.IO.Path.GetFileName(path);
            ulong? storedParentId = null;
            string storedName = null;
            bool found = false;

            if (fileSystemItemType == FileSystemItemType.File)
            {
                if (TryGetRemoteItemInfoHandle(handle, remoteStorage.IsActive, out RemoteItemInfo itemInfo, out hr))
                {
                    storedParentId = itemInfo.ParentId;
                    storedName = itemInfo.Name;
                    found = true;
                }
            }
            else if (ParentIdResolver.TryGetFileId(handle, out ulong? fileId, out hr))
            {
                (bool, RemoteIdInfo) stored = await remoteStorage.TryReadEntryAsync(fileId.Value);
                if (stored.Item1)
                {
                    storedParentId = stored.Item2.ParentId;
                    storedName = stored.Item2.Name;
                    found = true;
                }
            }

            if (found)
            {
                // A rename differing only in letter case is treated as unchanged.
                if (currentParentId != storedParentId || !name.Equals(storedName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return (true, true, hr);
                }
                return (true, false, hr);
            }
            return (false, null, hr);
        }

        /// <summary>
        /// Returns the identifier of the parent folder.
        /// </summary>
        internal ulong GetParentId()
        {
            // The id is resolved once and cached for the life of this object, so a later move of
            // the item is not reflected. The trailing separator is trimmed first because
            // GetDirectoryName of "C:\a\b\" returns "C:\a\b" rather than the parent "C:\a".
            parentId = parentId ?? ParentIdResolver.GetFileId(System.IO.Path.GetDirectoryName(Path.TrimEnd(System.IO.Path.DirectorySeparatorChar)));
            return parentId.Value;
        }

        /// <summary>
        /// Attempts to get the identifier of the parent folder.
        /// </summary>
        internal bool TryGetParentId(out ulong? id, out ErrorInfo hr)
        {
            // A failed lookup leaves the cache empty, so the next call tries again.
            if (!parentId.HasValue)
            {
                string parentDirPath = System.IO.Path.GetDirectoryName(Path.TrimEnd(System.IO.Path.DirectorySeparatorChar));
                if (ParentIdResolver.TryGetFileId(parentDirPath, out id, out hr))
                {
                    parentId = id;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            id = parentId;
            // A cached value counts as success with result code 0.
            hr = (ErrorInfo)0;
            return true;
        }

        /// <summary>
        /// Creates the placeholder item instance using the correct type: <see cref="GalsaZa.FileSystem.Windows.PlaceholderFile"/> or <see cref="GalsaZa.FileSystem.Windows.PlaceholderFolder"/> .
        /// </summary>
        /// <param name="engine">Virtual drive engine.</param>
        /// <param name="path">Path to file or folder.</param>
        /// <param name="remoteStorage">Storage of remote item data.</param>
        static internal PlaceholderItem CreateForPath(EngineWindows engine, string path, IRemoteStorage remoteStorage)
        {
            // Any path that IsFile does not report as a file, including one that does not exist,
            // is created as a folder.
            FileSystemItemType type = ChangeGuard.IsFile(path) ? FileSystemItemType.File : FileSystemItemType.Folder;
            return CreateItem(engine, path, type, remoteStorage);
        }

        /// <summary>
        /// Creates the placeholder item instance using the correct type: <see cref="GalsaZa.FileSystem.Windows.PlaceholderFile"/> or <see cref="GalsaZa.FileSystem.Windows.PlaceholderFolder"/> .
        /// </summary>
        /// <param name="engine">Virtual drive engine.</param>
        /// <param name="path">Path to file or folder.</param>
        /// <param name="remoteStorage">Storage of remote item data.</param>
        /// <param name="item">Created instance.</param>
        static internal bool TryCreateForPath(EngineWindows engine, string path, IRemoteStorage remoteStorage, out PlaceholderItem item)
        {
            // Any exception while reading attributes is swallowed and reported as false with a
            // null item.
            try
            {
                if (WindowsFileSystemItem.TryGetAttributes(path, out FileAttributes? attributes))
                {
                    // The Directory bit alone decides the type; everything else is a file.
                    FileSystemItemType type = (attributes.Value & FileAttributes.Directory) != 0 ? FileSystemItemType.Folder : FileSystemItemType.File;
                    item = CreateItem(engine, path, type, remoteStorage);
                    return true;
                }
            }
            catch
            {
            }
            item = null;
            return false;
        }

        /// <summary>
        /// Creates the placeholder item instance using the correct type: <see cref="GalsaZa.FileSystem.Windows.PlaceholderFile"/> or <see cref="GalsaZa.FileSystem.Windows.PlaceholderFolder"/> .
        /// </summary>
        /// <param name="engine">Virtual drive engine.</param>
        /// <param name="path">Path to file or folder.</param>
        /// <param name="fileSystemItemType">Specifies if the item is a folder or a file.</param>
        /// <param name="remoteStorage">Storage of remote item data.</param>
        static internal PlaceholderItem CreateItem(EngineWindows engine, string path, FileSystemItemType fileSystemItemType, IRemoteStorage remoteStorage)
        {
            // Any type other than File yields a folder.
            PlaceholderItem item = (fileSystemItemType != FileSystemItemType.File) ?
                        new PlaceholderFolder(engine, path, remoteStorage) :
                        new PlaceholderFile(engine, path, remoteStorage);
            return item;
        }

        /// <summary>
        /// Returns the file or folder placeholder state: regular file or folder, offline file or folder, placeholder file or folder, etc.
        /// Use data returned from this method with care. It may change anytime.
        /// </summary>
        /// <returns>Operation details. See <see cref="GalsaZa.FileSystem.Windows.PlaceholderState"/> for states description.</returns>
        public PlaceholderState GetState()
        {
            return GetPlaceholderStateByPath(Path);
        }

        /// <summary>
        /// Attempts to get file or folder placeholder state: regular file or folder, offline file or folder, placeholder file or folder, etc.
        /// Returns <b>true</b> on success, <b>false</b> otherwise. Use data returned from this method with care. It may change anytime.
        /// </summary>
        /// <param name="state">Operation details. See <see cref="GalsaZa.FileSystem.Windows.PlaceholderState"/> for states description.</param>
        /// <returns>Returns <b>true</b> on success, <b>false</b> otherwise.</returns>
        public bool TryGetState(out PlaceholderState? state)
        {
            return TryGetPlaceholderState(Path, out state);
        }

        /// <summary>
        /// Determines if local file or folder with the given path is a placeholder. Use data returned from this method with care. 
        /// It may change anytime.
        /// </summary>
        /// <param name="userFileSystemPath">Path to file or folder.</param>
        /// <returns><b>True</b> if the item is a placeholder, <b>false</b> otherwise.</returns>
        public static bool IsPlaceholder(string userFileSystemPath)
        {
            PlaceholderState state = GetPlaceholderStateByPath(userFileSystemPath);
            // Only the Placeholder flag is tested; other state flags are ignored.
            return (state & PlaceholderState.Placeholder) != PlaceholderState.NoStates;
        }

        /// <summary>
        /// Determines if the file or folder with the given path is a placeholder.
        /// </summary>
        /// <param name="path">Path to file or folder.</param>
        /// <param name="isPlaceholder"><b>True</b> if the item is a placeholder, <b>null</b> if the operation failed.</param>
        /// <param name="hr">Result code.</param>
        /// <returns><b>True</b> if the operation succeeded, <b>false</b> if it failed.</returns>
        static internal bool TryGetIsPlaceholderByPath(string path, out bool? isPlaceholder, out ErrorInfo hr)
        {
            // Only attribute read access is asked for, and all sharing modes are allowed so the
            // check does not block other handles on the item.
            using (SafeFileHandle safeHandle = WindowsFileSystemItem.OpenHandle(path, FileApi.AccessSettings.ReadAttributes, FileMode.Open, FileShare.Delete | FileShare.Read | FileShare.Write, out hr))
            {
                if (!safeHandle.IsInvalid)
                {
                    if (TryGetIsPlaceholderHandle(safeHandle, out isPlaceholder, out hr))
                    {
                        return true;
                    }
                }
            }
            // Reached when the handle is invalid or the state read failed; hr then holds whichever
            // call failed last.
            isPlaceholder = null;
            return false;
        }

        /// <summary>
        /// Determines if the file or folder is a placeholder.
        /// </summary>
        /// <param name="handle">File handle.</param>
        /// <param name="isPlaceholder"><b>True</b> if the item is a placeholder, <b>null</b> if the operation failed.</param>
        /// <param name="hr">Result code.</param>
        /// <returns><b>True</b> if the operation succeeded, <b>false</b> if it failed.</returns>
        static internal bool TryGetIsPlaceholderHandle(SafeFileHandle handle, out bool? isPlaceholder, out ErrorInfo hr)
        {
            if (TryGetPlaceholderStateHandle(handle, out PlaceholderState? state, out hr))
            {
                isPlaceholder = (state & PlaceholderState.Placeholder) != PlaceholderState.NoStates;
                return true;
            }
            else
            {
                isPlaceholder = null;
                return false;
            }
        }

        /// <summary>
        /// Sets the IN-SYNC attribute for the file or folder.
        /// </summary>
        /// <param name="inSync">Windows will display 3 different sync status icons for placeholders: sync, sync pending, sync problem. Selecting <b>true</b> will display green check mark, <b>false</b> will display blue arrow.</param>
        /// <param name="cancellationToken">Optional <see cref="System.Threading.CancellationToken"/> to cancel the operation.</param>
        public void SetInSync(bool inSync, CancellationToken cancellationToken = default)
        {
            // A cancelled token returns without changing anything and without throwing.
            if (cancellationToken.IsCancellationRequested)
                return;

            // Write access to the in-sync state is requested but write sharing is not, so opening
            // fails while another handle has the item open for writing.
            using (var safeHandle = WindowsFileSystemItem.OpenFile(Path, FileApi.AccessSettings.WriteInSyncState, FileMode.Open, FileShare.Delete | FileShare.Read))
            {
                SetInSyncHandle(safeHandle.SafeHandle, inSync);
            }
        }

        /// <summary>
        /// Retrieves the IN-SYNC attribute for the file or folder.
        /// </summary>
        /// <returns>Returns <b>true</b> if Windows displays green check mark, <b>false</b> Windows displays blue arrow icon in Explorer next to the file or folder.</returns>
        public bool GetInSync()
        {
            using (var safeHandle = WindowsFileSystemItem.OpenFile(Path, FileApi.AccessSettings.ReadAttributes, FileMode.Open, FileShare.Delete | FileShare.Read | FileShare.Write))
            {
                return IsInSyncHandle(safeHandle.SafeHandle);
            }
        }

        /// <summary>
        /// Retrieves the IN-SYNC attribute for the file or folder.
        /// Returns <b>true</b> if the operation succeeded, <b>false</b> otherwise.
        /// </summary>
        /// <param name="inSync">Returns <b>true</b> if Windows displays green check mark, <b>false</b> Windows displays blue arrow icon in Explorer next to the file or folder.</param>
        /// <returns>Returns <b>true</b> if the operation succeeded, <b>false</b> otherwise.</returns>
        internal bool TryGetInSync(out bool? inSync)
        {
            return TryGetInSyncWithError(out inSync, out _);
        }

        /// <summary>
        /// Retrieves the IN-SYNC attribute for the file or folder.
        /// Returns <b>true</b> if the operation succeeded, <b>false</b> otherwise.
        /// </summary>
        /// <param name="inSync">Returns <b>true</b> if Windows displays green check mark, <b>false</b> Windows displays blue arrow icon in Explorer next to the file or folder.</param>
        /// <param name="hr">Result code</param>
        /// <returns>Returns <b>true</b> if the operation succeeded, <b>false</b> otherwise.</returns>
        internal bool TryGetInSyncWithError(out bool? inSync, out ErrorInfo hr)
        {
            return TryGetInSyncByPath(Path, out inSync, out hr);
        }

        /// <summary>
        /// Retrieves the IN-SYNC attribute for the file or folder.
        /// Returns <b>true</b> if the operation succeeded, <b>false</b> otherwise.
        /// </summary>
        /// <param name="path">Path to file or folder.</param>
        /// <param name="inSync">Returns <b>true</b> if Windows displays green check mark, <b>false</b> Windows displays blue arrow icon in Explorer next to the file or folder.</param>
        /// <param name="hr">Result code</param>
        /// <returns>Returns <b>true</b> if the operation succeeded, <b>false</b> otherwise.</returns>
        internal static bool TryGetInSyncByPath(string path, out bool? inSync, out ErrorInfo hr)
        {
            using (SafeFileHandle safeHandle = WindowsFileSystemItem.OpenHandle(path, FileApi.AccessSettings.ReadAttributes, FileMode.Open, FileShare.Delete | FileShare.Read | FileShare.Write, out hr))
            {
                if (!safeHandle.IsInvalid)
                {
                    return TryGetInSyncHandle(safeHandle, out inSync, out hr);
                }
            }
            inSync = null;
            return false;
        }

        /// <summary>
        /// Returns the remote storage item ID of the placeholder item.
        /// Remote storage item ID can be used to store file URL or file IDs.
        /// </summary>
        /// <returns>Remote storage item ID of the placeholder item.</returns>
        public byte[] GetRemoteStorageItemId()
        {
            // Returns null when the placeholder has no file identity.
            return GetRemoteItemInfo(Path, RemoteStorage.IsActive)?.RemoteStorageItemId;
        }

        /// <summary>
        /// Attempts to get the remote storage item ID of the placeholder item.
        /// Remote storage item ID can be used to store file URL or file IDs.
        /// </summary>
        /// <param name="remoteStorageItemId">The remote storage item ID of the placeholder item.</param>
        /// <returns>Returns <b>true</b> if item ID was obtained, <b>false</b> otherwise.</returns>
        public bool TryGetRemoteStorageItemId(out byte[] remoteStorageItemId)
        {
            return TryGetRemoteIdInternal(out remoteStorageItemId, out _);
        }

        /// <summary>
        /// Attempts to get the remote storage item ID of the placeholder item.
        /// </summary>
        /// <param name="remoteStorageItemId">The remote storage item ID of the placeholder item.</param>
        /// <param name="hr">Result code.</param>
        /// <returns>Returns <b>true</b> if item ID was obtained, <b>false</b> otherwise.</returns>
        internal bool TryGetRemoteIdInternal(out byte[] remoteStorageItemId, out ErrorInfo hr)
        {
            if (TryGetRemoteItemInfo(Path, RemoteStorage.IsActive, out RemoteItemInfo itemInfo, out hr))
            {
                remoteStorageItemId = itemInfo.RemoteStorageItemId;
                return true;
            }
            else
            {
                remoteStorageItemId = null;
                return false;
            }
        }

        /// <summary>
        /// Sets the remote storage item ID for the placeholder item.
        /// Remote storage item ID can be used to store file URL or file IDs.
        /// </summary>
        /// <param name="remoteStorageItemId">The remote storage item ID of the placeholder item.</param>
        public void SetRemoteStorageItemId(byte[] remoteStorageItemId)
        {
            RemoteItemInfo itemInfo;
            using (var safeHandle = WindowsFileSystemItem.OpenFile(Path, FileApi.AccessSettings.ReadAttributes | FileApi.AccessSettings.WritePlaceholder, FileMode.Open, FileShare.Delete | FileShare.Read | FileShare.Write))
            {
                // Existing remote item data is read first so that only the remote id is replaced
                // and the stored parent id, name and additional data are kept.
                itemInfo = GetRemoteItemInfoHandle(safeHandle.SafeHandle, RemoteStorage.IsActive);
                if (itemInfo is null)
                {
                    // When no identity exists yet, a new record is built from the current name and
                    // parent id, with no additional data.
                    string itemName = System.IO.Path.GetFileName(Path.TrimEnd(System.IO.Path.DirectorySeparatorChar));
                    var filesystemType = (this is PlaceholderFile) ? FileSystemItemType.File : FileSystemItemType.Folder;
                    itemInfo = new RemoteItemInfo(filesystemType, remoteStorageItemId,
                        null, RemoteStorage.IsActive, GetParentId(),
                        itemName);
                }
                itemInfo.RemoteStorageItemId = remoteStorageItemId;
                // The handle was opened with both read and write placeholder access so the read
                // and the write above use one handle.
                SetRemoteItemInfoHandle(safeHandle.SafeHandle, itemInfo, out _);
            }

            if (RemoteStorage.IsActive)
            {
                ItemIdentity identity = BuildSyncItemInfo();
                // The save to remote storage is started but not awaited, so this method returns
                // before it finishes and its failure is not observed here.
                _ = RemoteStorage.WriteItemAsync(identity, itemInfo.Serialize(), default);
            }
        }

        /// <summary>
        /// Returns information about this file or folder item.
        /// </summary>
        /// <returns>The file or folder information.</returns>
        internal ItemIdentity BuildSyncItemInfo()
        {
            // The item's own file id and its cached parent id together key the record in remote
            // storage.
            ulong fileIdentifier = ParentIdResolver.GetFileId(Path);

            ulong parentDirFileIdentifier = GetParentId();

            string name = System.IO.Path.GetFileName(Path);

            return new ItemIdentity(GetItemType(), fileIdentifier, parentDirFileIdentifier, name);
        }

        /// <summary>
        /// Updates the user interface to reflect the actual file or folder content.
        /// </summary>
        public void UpdateUI()
        {
            UpdateUI(Path);
        }

        /// <summary>
        /// Updates the user interface to reflect the actual file or folder content.
        /// </summary>
        /// <param name="userFileSystemPath">Path to file or folder.</param>
        public static void UpdateUI(string userFileSystemPath)
        {
            // The shell is told the item changed so Explorer redraws its icon and status.
            ShellExecute.NotifyChange(ShellChangeEvents.UpdateItem, ShellChangeFlags.Path, userFileSystemPath, null);
        }

        /// <summary>
        /// Notifies the shell about the given change of the file or folder.
        /// </summary>
        /// <param name="changeEvent">Change event.</param>
        /// <param name="path">Path to file or folder.</param>
        internal static void UpdateUIFor(ShellChangeEvents changeEvent, string path)
        {
            ShellExecute.NotifyChange(changeEvent, ShellChangeFlags.Path, path, null);
        }

        /// <summary>
        /// Sets the result of synchronization.
        /// </summary>
        /// <param name="status">True sets error state, false - success.</param>
        public void SetConflictStatus(bool status)
        {
            SetErrorStatusByPath(Path, status, out ErrorInfo hr);
            // ThrowOnError turns a failed result code into an exception; success returns normally.
            ErrorInfo.ThrowOnError(hr.ToHResult(), null);
        }

        /// <summary>
        /// Sets the result of synchronization.
        /// </summary>
        /// <param name="userFileSystemPath">Path to file or folder.</param>
        /// <param name="status">True sets error state, false - success.</param>
        public static void SetErrorStatus(string userFileSystemPath, bool status)
        {
            SetErrorStatusByPath(userFileSystemPath, status, out ErrorInfo hr);
            ErrorInfo.ThrowOnError(hr.ToHResult(), null);
        }

        /// <summary>
        /// Returns the error status.
        /// </summary>
        /// <returns>True if error status is set, false - otherwise.</returns>
        public bool GetErrorStatus()
        {
            // The result code is checked before status is returned, so status is returned only
            // after a successful read.
            ErrorStatusNative.TryGetErrorStatus(Path, out bool status, out ErrorInfo hr);
            ErrorInfo.ThrowOnError(hr.ToHResult(), null);
            return status;
        }

        /// <summary>
        /// Returns the error status.
        /// </summary>
        /// <param name="userFileSystemPath">Path to file or folder.</param>
        /// <returns>True if error status is set, false - otherwise.</returns>
        public static bool GetErrorStatus(string userFileSystemPath)
        {
            ErrorStatusNative.TryGetErrorStatus(userFileSystemPath, out bool status, out ErrorInfo hr);
            ErrorInfo.ThrowOnError(hr.ToHResult(), null);
            return status;
        }

        /// <summary>
        /// Sets the result of synchronization.
        /// </summary>
        /// <param name="status">True sets error state, false - success.</param>
        /// <returns>Returns true if the operation succeeded, false otherwise.</returns>
        public bool TrySetErrorStatus(bool status)
        {
            SetErrorStatusByPath(Path, status, out ErrorInfo hr);
            // The Try variants return the result of hr instead of throwing.
            return hr.Succeeded();
        }

        /// <summary>
        /// Sets the result of synchronization.
        /// </summary>
        /// <param name="userFileSystemPath">Path to file or folder.</param>
        /// <param name="status">True sets error state, false - success.</param>
        /// <returns>True if method call succeeds, false otherwise.</returns>
        public static bool TrySetErrorStatus(string userFileSystemPath, bool status)
        {
            SetErrorStatusByPath(userFileSystemPath, status, out ErrorInfo hr);
            return hr.Succeeded();
        }

        /// <summary>
        /// Returns the error status.
        /// </summary>
        /// <param name="status">True if error status is set, false - otherwise.</param>
        /// <returns>True if the operation succeeds, false otherwise.</returns>
        public bool TryGetErrorStatus(out bool status)
        {
            ErrorStatusNative.TryGetErrorStatus(Path, out status, out ErrorInfo hr);
            return hr.Succeeded();
        }

        /// <summary>
        /// Returns the error status.
        /// </summary>
        /// <param name="userFileSystemPath">Path to file or folder.</param>
        /// <param name="status">True if error status is set, false - otherwise.</param>
        /// <returns>True if operation succeeds, false otherwise.</returns>
        public static bool TryGetErrorStatus(string userFileSystemPath, out bool status)
        {
            ErrorStatusNative.TryGetErrorStatus(userFileSystemPath, out status, out ErrorInfo hr);
            return hr.Succeeded();
        }

        /// <summary>
        /// Sets the result of synchronization.
        /// </summary>
        /// <param name="path">Path to file or folder.</param>
        /// <param name="status">True sets error state, false - success.</param>
        /// <param name="hr">Result code.</param>
        /// <returns>True if operation succeeds, false otherwise.</returns>
        static internal bool SetErrorStatusByPath(string path, bool status, out ErrorInfo hr)
        {
            if (!ErrorStatusNative.TrySetErrorStatus(path, status, out hr))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines if the file or folder is pinned.
        /// </summary>
        /// <returns><b>True</b> if the item is pinned, <b>false</b> if not.</returns>
        internal bool IsPinned()
        {
            // The attribute is read by path each call, so the result reflects the current state
            // rather than a cached one.
            var attributes = (int)File.GetAttributes(Path);
            // FILE_ATTRIBUTE_PINNED
            if ((attributes & 0x00080000) != 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Retrieves the IN-SYNC attribute for the file or folder.
        /// </summary>
        /// <param name="safeHandle">File handle.</param>
        /// <returns>Returns <b>true</b> if Windows displays green check mark, <b>false</b> Windows displays blue arrow icon in Explorer next to the file or folder.</returns>
        static internal bool IsInSyncHandle(SafeFileHandle safeHandle)
        {
            // CfGetPlaceholderInfo throws when the item is not a placeholder, so this method is
            // only for handles of placeholders.
            return CldApi.CfGetPlaceholderInfo<CldApi.CF_PLACEHOLDER_BASIC_INFO>((NativeHandle)safeHandle).InSyncState == CldApi.InSyncState.InSync;
        }

        /// <summary>
        /// Determines if the entry is in-sync.
        /// </summary>
        /// <param name="safeHandle">File handle.</param>
        /// <param name="inSync">Whether the item is in sync.</param>
        /// <param name="hr">Result code.</param>
        /// <returns><b>True</b> if the operation succeeds, <b>false</b> otherwise.</returns>
        static internal bool TryGetInSyncHandle(SafeFileHandle safeHandle, out bool? inSync, out ErrorInfo hr)
        {
            if (PlaceholderNative.TryGetPlaceholderInfo((NativeHandle)safeHandle, out CldApi.CF_PLACEHOLDER_BASIC_INFO placeholderBasicInfo, out hr))
            {
                // Only the InSync state maps to true; every other in-sync state reads as not in
                // sync.
                inSync = placeholderBasicInfo.InSyncState == CldApi.InSyncState.InSync;
                return true;
            }
            inSync = null;
            return false;
        }

        /// <summary>
        /// Sets the IN-SYNC attribute for the file or folder.
        /// </summary>
        /// <param name="safeHandle">File handle.</param>
        /// <param name="inSync">Windows will display 3 different sync status icons for placeholders: sync, sync pending, sync problem. Selecting <b>true</b> will display green check mark, <b>false</b> will display blue arrow.</param>
        static internal void SetInSyncHandle(SafeFileHandle safeHandle, bool inSync)
        {
            TrySetInSyncHandle(safeHandle, inSync, out ErrorInfo hr);
            hr.ThrowIfFailed(null);
        }

        /// <summary>
        /// Sets the IN-SYNC attribute for the file or folder.
        /// </summary>
        /// <param name="safeHandle">File handle.</param>
        /// <param name="inSync">Windows will display 3 different sync status icons for placeholders: sync, sync pending, sync problem. 
        /// Selecting <b>true</b> will display green check mark, <b>false</b> will display blue arrow.</param>
        /// <param name="hr">Result code</param>
        static internal bool TrySetInSyncHandle(SafeFileHandle safeHandle, bool inSync, out ErrorInfo hr)
        {
            // The update sequence number is passed as zero and not read back, so the update is not
            // tied to a specific prior version of the file.
            long usn = 0;
            hr = CldApi.CfSetInSyncState((NativeHandle)safeHandle, inSync ? CldApi.InSyncState.InSync : CldApi.InSyncState.NotInSync, CldApi.SetInSyncFlags.None, ref usn);
            return hr.Succeeded();
        }

        /// <summary>
        /// Sets the IN-SYNC attribute for the file or folder.
        /// </summary>
        /// <param name="path">Path to file or folder.</param>
        /// <param name="inSync">Windows will display 3 different sync status icons for placeholders: sync, sync pending, sync problem. Selecting <b>true</b> will display green check mark, <b>false</b> will display blue arrow.</param>
        /// <param name="hr">Result code</param>
        static internal bool TrySetInSyncByPath(string path, bool inSync, out ErrorInfo hr)
        {
            using (SafeFileHandle safeHandle = WindowsFileSystemItem.OpenHandle(path, FileApi.AccessSettings.WriteInSyncState, FileMode.Open, FileShare.Delete | FileShare.Read, out hr))
            {
                if (!safeHandle.IsInvalid)
                {
                    TrySetInSyncHandle(safeHandle, inSync, out hr);
                    return hr.Succeeded();
                }
            }
            // An invalid handle overwrites the result code from the open with the generic failure
            // code 1.
            hr = (ErrorInfo)1;
            return false;
        }

        /// <summary>
        /// Returns the remote storage item ID of the placeholder item.
        /// </summary>
        /// <param name="safeHandle">File handle.</param>
        /// <param name="useRemoteStorage">Specifies if the remote storage is used.</param>
        /// <returns>Remote storage item ID.</returns>
        static internal byte[] GetRemoteStorageItemIdHandle(SafeFileHandle safeHandle, bool useRemoteStorage)
        {
            return GetRemoteItemInfoHandle(safeHandle, useRemoteStorage)?.RemoteStorageItemId;
        }

        /// <summary>
        /// Sets the remote item data of the placeholder item.
        /// </summary>
        /// <param name="safeHandle">File handle.</param>
        /// <param name="itemInfo">Remote item data.</param>
        /// <param name="hr">Result code.</param>
        /// <param name="inSync">true - mark the item in-sync, false - clear the in-sync state, null - do not change the in-sync state.</param>
        static private void SetRemoteItemInfoHandle(SafeFileHandle safeHandle, RemoteItemInfo itemInfo, out ErrorInfo hr, bool? inSync = null)
        {
            TrySetRemoteItemInfoHandle(safeHandle, itemInfo, out hr, inSync);
            hr.ThrowIfFailed(null);
        }

        /// <summary>
        /// Sets the remote item data of the placeholder item.
        /// </summary>
        /// <param name="safeHandle">File handle.</param>
        /// <param name="itemInfo">Remote item data.</param>
        /// <param name="hr">Result code.</param>
        /// <param name="inSync">true - mark the item in-sync, false - clear the in-sync state, null - do not change the in-sync state.</param>
        /// <returns>True if the operation succeeded, false otherwise.</returns>
        static private bool TrySetRemoteItemInfoHandle(SafeFileHandle safeHandle, RemoteItemInfo itemInfo, out ErrorInfo hr, bool? inSync = null)
        {
            CldApi.PlaceholderFlags flags = CldApi.PlaceholderFlags.None;
            // A null inSync leaves both flags clear, so the in-sync state of the item is not
            // touched.
            if (inSync.HasValue && inSync.Value)
            {
                flags |= CldApi.PlaceholderFlags.MarkInSync;
            }
            if (inSync.HasValue && !inSync.Value)
            {
                flags |= CldApi.PlaceholderFlags.ClearInSync;
            }

            byte[] serializedItemInfo = itemInfo.Serialize();

            // The serialized data is pinned for the duration of the native call so the garbage
            // collector cannot move it while native code reads the pointer.
            using (PinnedBuffer buffer = new PinnedBuffer(serializedItemInfo))
            {
                long usn = 0;
                // Only the file identity is replaced; no metadata and no ranges to dehydrate are
                // passed.
                hr = PlaceholderNative.UpdatePlaceholder((NativeHandle)safeHandle, IntPtr.Zero, (IntPtr)(NativePointer)buffer, (uint)buffer.GetSize(), null, 0, flags, ref usn, IntPtr.Zero);
                return hr.Succeeded();
            }
        }

        /// <summary>
        /// Sets the remote item data of the placeholder item.
        /// </summary>
        /// <param name="path">Path to file or folder.</param>
        /// <param name="itemInfo">Remote item data.</param>
        /// <param name="inSync">true - mark the item in-sync, false - clear the in-sync state, null - do not change the in-sync state.</param>
        /// <param name="cancellationToken">Optional <see cref="System.Threading.CancellationToken"/> to cancel the operation.</param>
        static internal void SetRemoteIdByPath(string path, RemoteItemInfo itemInfo, bool? inSync = null, CancellationToken cancellationToken = default)
        {
            // A cancelled token returns without changes and without throwing, unlike the Try
            // variant, which reports failure code 1.
            if (cancellationToken.IsCancellationRequested) return;
            using (var safeHandle = WindowsFileSystemItem.OpenFile(path, FileApi.AccessSettings.WritePlaceholder, FileMode.Open, FileShare.Delete | FileShare.Read | FileShare.Write))
            {
                ErrorInfo hr;
                SetRemoteItemInfoHandle(safeHandle.SafeHandle, itemInfo, out hr, inSync);
            }
        }

        /// <summary>
        /// Attempts to set the remote item data of the placeholder item.
        /// </summary>
        /// <param name="path">Path to file or folder.</param>
        /// <param name="itemInfo">Remote item data.</param>
        /// <param name="hr">Result code.</param>
        /// <param name="inSync">true - mark the item in-sync, false - clear the in-sync state, null - do not change the in-sync state.</param>
        /// <param name="cancellationToken">Optional <see cref="System.Threading.CancellationToken"/> to cancel the operation.</param>
        /// <returns>True if the operation succeeded, false otherwise.</returns>
        static internal bool TrySetRemoteIdByPath(string path, RemoteItemInfo itemInfo, out ErrorInfo hr, bool? inSync = null, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                // Cancellation is reported as failure with result code 1.
                hr = (ErrorInfo)1;
                return false;
            }

            using (SafeFileHandle safeHandle = WindowsFileSystemItem.OpenHandle(path, FileApi.AccessSettings.WritePlaceholder, FileMode.Open, FileShare.Delete | FileShare.Read | FileShare.Write, out hr))
            {
                if (!safeHandle.IsInvalid)
                {
                    if (TrySetRemoteItemInfoHandle(safeHandle, itemInfo, out hr, inSync))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the file identity.
        /// </summary>
        /// <param name="path">Path to file or folder.</param>
        /// <returns>Returns file identity.</returns>
        static internal byte[] GetFileIdentityByPath(string path)
        {
            using (var safeHandle = WindowsFileSystemItem.OpenFile(path, FileApi.AccessSettings.ReadAttributes, FileMode.Open, FileShare.Delete | FileShare.Read | FileShare.Write))
            {
                return ReadFileIdentity(safeHandle.SafeHandle);
            }
        }

        /// <summary>
        /// Returns the file identity.
        /// </summary>
        /// <param name="safeHandle">File handle.</param>
        /// <returns>Returns file identity.</returns>
        static private byte[] ReadFileIdentity(SafeFileHandle safeHandle)
        {
            CldApi.CF_PLACEHOLDER_BASIC_INFO placeholderInfo = CldApi.CfGetPlaceholderInfo<CldApi.CF_PLACEHOLDER_BASIC_INFO>((NativeHandle)safeHandle);

            // A null or zero-length identity is reported as null, so callers treat an empty
            // identity as "no remote data".
            if (placeholderInfo.FileIdentity == null || placeholderInfo.FileIdentityLength == 0)
            {
                return null;
            }
            return placeholderInfo.FileIdentity;
        }

        static private bool TryReadFileIdentity(SafeFileHandle safeHandle, out byte[] fileIdentity, out ErrorInfo hr)
        {
            if (PlaceholderNative.TryGetPlaceholderInfo((NativeHandle)safeHandle, out CldApi.CF_PLACEHOLDER_BASIC_INFO placeholderInfo, out hr))
            {
                // An empty identity makes this return false, and hr may still report success, so
                // callers must test the return value.
                if (placeholderInfo.FileIdentity != null && placeholderInfo.FileIdentityLength != 0)
                {
                    fileIdentity = placeholderInfo.FileIdentity;
                    return true;
                }
            }
            fileIdentity = null;
            return false;
        }

        /// <summary>
        /// Returns the file identity.
        /// </summary>
        /// <param name="path">Path to file or folder.</param>
        /// <param name="fileIdentity">Returns file identity.</param>
        /// <param name="hr">Result code.</param>
        /// <returns>Returns true if the operation succeeded, false otherwise.</returns>
        static internal bool TryGetFileIdentityByPath(string path, out byte[] fileIdentity, out ErrorInfo hr)
        {
            using (SafeFileHandle safeHandle = WindowsFileSystemItem.OpenHandle(path, FileApi.AccessSettings.ReadAttributes, FileMode.Open, FileShare.Delete | FileShare.Read | FileShare.Write, out hr))
            {
                if (!safeHandle.IsInvalid)
                {
                    return TryReadFileIdentity(safeHandle, out fileIdentity, out hr);
                }
            }
            fileIdentity = null;
            return false;
        }

        /// <summary>
        /// Returns the remote item data of the placeholder item.
        /// </summary>
        /// <param name="safeHandle">File handle.</param>
        /// <param name="useRemoteStorage">Specifies if the remote storage is used.</param>
        /// <returns>Remote item data or <b>null</b> if none is set.</returns>
        static private RemoteItemInfo GetRemoteItemInfoHandle(SafeFileHandle safeHandle, bool useRemoteStorage)
        {
            byte[] fileIdentity = ReadFileIdentity(safeHandle);
            RemoteItemInfo itemInfo = null;
            // Parsing happens only for non-empty data; otherwise the result is null.
            if (fileIdentity != null && fileIdentity.Length != 0)
            {
                itemInfo = RemoteItemInfo.ParseRemoteItemInfo(fileIdentity, useRemoteStorage);
            }
            return itemInfo;
        }

        static private bool TryGetRemoteItemInfoHandle(SafeFileHandle safeHandle, bool useRemoteStorage, out RemoteItemInfo itemInfo, out ErrorInfo hr)
        {
            if (TryReadFileIdentity(safeHandle, out byte[] fileIdentity, out hr))
            {
                if (fileIdentity != null && fileIdentity.Length != 0)
                {
                    itemInfo = RemoteItemInfo.ParseRemoteItemInfo(fileIdentity, useRemoteStorage);
                    return true;
                }
            }
            itemInfo = null;
            return false;
        }

        /// <summary>
        /// Returns the remote item data of the placeholder item.
        /// </summary>
        /// <param name="path">Path to file or folder.</param>
        /// <param name="useRemoteStorage">Specifies if the remote storage is used.</param>
        /// <returns>Remote item data or <b>null</b> if none is set.</returns>
        static internal RemoteItemInfo GetRemoteItemInfo(string path, bool useRemoteStorage)
        {
            using (var safeHandle = WindowsFileSystemItem.OpenFile(path, FileApi.AccessSettings.ReadAttributes, FileMode.Open, FileShare.Delete | FileShare.Read | FileShare.Write))
            {
                return GetRemoteItemInfoHandle(safeHandle.SafeHandle, useRemoteStorage);
            }
        }

        /// <summary>
        /// Attempts to get the remote item data of the placeholder item.
        /// </summary>
        /// <param name="path">Path to file or folder.</param>
        /// <param name="useRemoteStorage">Specifies if the remote storage is used.</param>
        /// <param name="itemInfo">Remote item data.</param>
        /// <param name="hr">Result code.</param>
        /// <returns>True if the operation succeeds, false otherwise.</returns>
        static internal bool TryGetRemoteItemInfo(string path, bool useRemoteStorage, out RemoteItemInfo itemInfo, out ErrorInfo hr)
        {
            using (SafeFileHandle safeHandle = WindowsFileSystemItem.OpenHandle(path, FileApi.AccessSettings.ReadAttributes, FileMode.Open, FileShare.Delete | FileShare.Read | FileShare.Write, out hr))
            {
                if (!safeHandle.IsInvalid)
                {
                    return TryGetRemoteItemInfoHandle(safeHandle, useRemoteStorage, out itemInfo, out hr);
                }
            }
            itemInfo = null;
            return false;
        }

        static internal ulong GetSyncRootFileIdHandle(SafeFileHandle safeHandle)
        {
            return CldApi.CfGetPlaceholderInfo<CldApi.CF_PLACEHOLDER_BASIC_INFO>((NativeHandle)safeHandle).SyncRootFileId;
        }

        static internal ulong GetSyncRootFileIdByPath(string path)
        {
            using (var safeHandle = WindowsFileSystemItem.OpenFile(path, FileApi.AccessSettings.ReadAttributes, FileMode.Open, FileShare.Delete | FileShare.Read | FileShare.Write))
            {
                return GetSyncRootFileIdHandle(safeHandle.SafeHandle);
            }
        }

        static internal bool TryGetSyncRootFileIdByPath(string path, out ulong fileIdentifier)
        {
            // The handle is closed in finally on both success and failure, including when
            // GetSyncRootFileIdHandle throws.
            SafeFileHandle safeHandle = null;
            try
            {
                if (WindowsFileSystemItem.TryOpenHandle(path, FileApi.AccessSettings.ReadAttributes, FileMode.Open, FileShare.Delete | FileShare.Read | FileShare.Write, out safeHandle))
                {
                    fileIdentifier = GetSyncRootFileIdHandle(safeHandle);
                    return true;
                }
            }
            finally
            {
                safeHandle?.Close();
                safeHandle?.Dispose();
            }
            // A failed open reports 0, which callers must not take as a real id.
            fileIdentifier = 0;
            return false;
        }

        /// <summary>
        /// Converts the file or folder into a placeholder with the given file identity.
        /// </summary>
        /// <param name="safeHandle">File handle.</param>
        /// <param name="fileIdentity">File identity.</param>
        /// <param name="markInSync">Marks the item in-sync.</param>
        /// <param name="dehydrate">Dehydrates the file content.</param>
        static private async Task<(bool, ErrorInfo)> SetFileIdentityAsync(SafeFileHandle safeHandle, byte[] fileIdentity, bool markInSync = true, bool dehydrate = false)
        {
            // By default the item is marked in sync and file content is kept.
            CldApi.HydrationFlags flags = CldApi.HydrationFlags.None;
            if (markInSync)
            {
                flags |= CldApi.HydrationFlags.MarkInSync;
            }
            if (dehydrate)
            {
                flags |= CldApi.HydrationFlags.Dehydrate;
            }

            using (PinnedBuffer buffer = new PinnedBuffer(fileIdentity))
            {
                // The identity buffer stays pinned until the native conversion returns.
                ErrorInfo hr = CldApi.CfConvertToPlaceholder((NativeHandle)safeHandle, (IntPtr)(NativePointer)buffer, (uint)buffer.GetSize(), flags, out long usn, IntPtr.Zero);
                return (hr.Succeeded(), hr);
            }
        }

        /// <summary>
        /// Converts the file or folder into a placeholder with the given file identity.
        /// </summary>
        /// <param name="path">Path to file or folder.</param>
        /// <param name="fileIdentity">File identity.</param>
        /// <param name="markInSync">Marks the item in-sync.</param>
        /// <param name="dehydrate">Dehydrates the file content.</param>
        /// <param name="cancellationToken">Optional <see cref="System.Threading.CancellationToken"/> to cancel the operation.</param>
        static internal async Task<(bool, ErrorInfo)> SetFileIdentityByPathAsync(string path, byte[] fileIdentity, bool markInSync = true, bool dehydrate = false, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return (false, (ErrorInfo)1);
            }

            // Dehydrating discards file data, so the handle is opened with write data access and
            // no sharing to keep other handles from using the content at the same time.
            FileShare share = dehydrate ? FileShare.None : FileShare.Read | FileShare.Write | FileShare.Delete;
            FileApi.AccessSettings access = dehydrate ? FileApi.AccessSettings.WriteData : FileApi.AccessSettings.WriteAttributes;
            ErrorInfo hr;
            using (SafeFileHandle safeHandle = WindowsFileSystemItem.OpenHandle(path, access, FileMode.Open, share, out hr))
            {
                if (!safeHandle.IsInvalid)
                {
                    return await SetFileIdentityAsync(safeHandle, fileIdentity, markInSync, dehydrate);
                }
            }
            return (false, hr);
        }

        /// <summary>
        /// Converts the file or folder into a placeholder and saves its remote item data.
        /// </summary>
        /// <param name="path">Path to file or folder.</param>
        /// <param name="remoteStorage">Storage of remote item data.</param>
        /// <param name="itemType">Specifies if the item is a folder or a file.</param>
        /// <param name="remoteStorageItemId">Remote storage item ID.</param>
        /// <param name="additionalData">Additional data stored with the item.</param>
        /// <param name="markInSync">Marks the item in-sync.</param>
        /// <param name="dehydrate">Dehydrates the file content.</param>
        /// <param name="cancellationToken">Optional <see cref="System.Threading.CancellationToken"/> to cancel the operation.</param>
        static internal async Task<(bool, ErrorInfo)> CreatePlaceholderAsync(string path, IRemoteStorage remoteStorage, FileSystemItemType itemType, byte[] remoteStorageItemId = null, byte[] additionalData = null, bool markInSync = true, bool dehydrate = false, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return (false, (ErrorInfo)1);
            }

            // Unlike SetFileIdentityByPathAsync, delete sharing is kept when dehydrating.
            FileShare share = dehydrate ? FileShare.Delete : FileShare.Read | FileShare.Write | FileShare.Delete;
            FileApi.AccessSettings access = dehydrate ? FileApi.AccessSettings.WriteData : FileApi.AccessSettings.WriteAttributes;
            // The name is taken without a trailing separator, so a path ending in one still
            // yields the item's name.
            string name = System.IO.Path.GetFileName(path.TrimEnd(System.IO.Path.DirectorySeparatorChar));
            // The separator is trimmed so GetDirectoryName returns the real parent rather than the
            // item itself.
            path = path.TrimEnd(System.IO.Path.DirectorySeparatorChar);

            ErrorInfo hr;
            ulong? itemParentId;
            ulong? fileId = null;
            // Both the parent id and the item's own id must resolve before anything is written;
            // the first failure's code is returned.
            if (!(ParentIdResolver.TryGetFileId(System.IO.Path.GetDirectoryName(path), out itemParentId, out hr)
                && ParentIdResolver.TryGetFileId(path, out fileId, out hr)))
            {
                return (false, hr);
            }

            byte[] fileIdentity = new RemoteItemInfo(itemType, remoteStorageItemId, additionalData, remoteStorage.IsActive, itemParentId, name).Serialize();
            if (remoteStorage.IsActive)
            {
                ItemIdentity identity = new ItemIdentity(itemType, fileId.Value, itemParentId.Value, name);
                // The record is saved to remote storage before the placeholder is converted, so a
                // failed conversion can leave a stored record for a regular file or folder.
                await remoteStorage.WriteItemAsync(identity, fileIdentity, cancellationToken);
            }

            using (SafeFileHandle safeHandle = WindowsFileSystemItem.OpenHandle(path, access, FileMode.Open, share, out hr))
            {
                if (!safeHandle.IsInvalid)
                {
                    return await SetFileIdentityAsync(safeHandle, fileIdentity, markInSync, dehydrate);
                }
            }
            return (false, hr);
        }

        /// <summary>
        /// Reads the stored remote item data and writes it back to the placeholder.
        /// </summary>
        /// <param name="path">Path to file or folder.</param>
        /// <param name="remoteStorage">Storage of remote item data.</param>
        /// <param name="cancellationToken">Optional <see cref="System.Threading.CancellationToken"/> to cancel the operation.</param>
        static internal async Task<(RemoteItemInfo, OperationResult)> GetRemoteItemAsync(string path, IRemoteStorage remoteStorage, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                // Cancellation returns a cancelled result with no item data.
                return (null, new OperationResult(OperationStatus.Cancelled, 0, null, null, null));
            }

            (bool, ErrorInfo, byte[]) identityResult = await GetFileIdentityAsync(path, remoteStorage, cancellationToken);
            if (!identityResult.Item1)
            {
                return (null, FailedOperationResult.Create(identityResult.Item2, 0, null, OperationStatus.Exception));
            }

            byte[] fileIdentity = identityResult.Item3;
            RemoteItemInfo itemInfo = RemoteItemInfo.ParseRemoteItemInfo(fileIdentity, remoteStorage.IsActive);
            ErrorInfo hr;
            ulong? itemParentId;
            string name;
            // Folders take their parent and name from the current path, while files keep the
            // parent and name stored in their identity.
            if (itemInfo.ItemType == FileSystemItemType.Folder)
            {
                if (!ParentIdResolver.TryGetFileId(System.IO.Path.GetDirectoryName(path), out itemParentId, out hr))
                {
                    return (itemInfo, FailedOperationResult.Create(hr, 0, null, OperationStatus.Exception));
                }
                name = System.IO.Path.GetFileName(path);
            }
            else
            {
                // Value throws if the stored file identity has no parent id.
                itemParentId = itemInfo.ParentId.Value;
                name = itemInfo.Name;
            }

            if (!ParentIdResolver.TryGetFileId(path, out ulong? fileId, out hr))
            {
                return (itemInfo, FailedOperationResult.Create(hr, 0, null, OperationStatus.Exception));
            }

            ItemIdentity identity = new ItemIdentity(itemInfo.ItemType, fileId.Value, itemParentId.Value, name);
            // The stored record is refreshed under the item's current file id before the identity
            // is written back to the placeholder.
            await remoteStorage.WriteItemAsync(identity, fileIdentity, cancellationToken);

            (bool, ErrorInfo) setResult = await SetFileIdentityByPathAsync(path, fileIdentity, false, false, cancellationToken);
            // The result is built from the write-back result code even when it succeeded.
            return (itemInfo, FailedOperationResult.Create(setResult.Item2, 0, null, OperationStatus.Exception));
        }

        /// <summary>
        /// Reads the file identity stored for the file or folder.
        /// </summary>
        /// <param name="path">Path to file or folder.</param>
        /// <param name="remoteStorage">Storage of remote item data.</param>
        /// <param name="cancellationToken">Optional <see cref="System.Threading.CancellationToken"/> to cancel the operation.</param>
        static internal async Task<(bool, ErrorInfo, byte[])> GetFileIdentityAsync(string path, IRemoteStorage remoteStorage, CancellationToken cancellationToken = default)
        {
            // Result code 1 is used as the generic failure code when TryIsFile gives no code of
            // its own.
            ErrorInfo hr = (ErrorInfo)1;
            if (cancellationToken.IsCancellationRequested)
            {
                return (false, (ErrorInfo)1, null);
            }

            if (!ChangeGuard.TryIsFile(path, out bool? isFile))
            {
                return (false, hr, null);
            }

            // Files are looked up by parent id and name, folders by their own file id.
            if (isFile.Value)
            {
                if (!ParentIdResolver.TryGetFileId(System.IO.Path.GetDirectoryName(path), out ulong? itemParentId, out hr))
                {
                    return (false, hr, null);
                }
                string name = System.IO.Path.GetFileName(path);
                (bool, byte[], ErrorInfo) byName = await remoteStorage.ReadDataWithStatusAsync(itemParentId.Value, name, cancellationToken);
                // The store returns (found, data, code); this reorders it to (found, code, data).
                return (byName.Item1, byName.Item3, byName.Item2);
            }

            if (!ParentIdResolver.TryGetFileId(path, out ulong? fileId, out hr))
            {
                return (false, hr, null);
            }
            (bool, byte[]) byId = await remoteStorage.TryReadBytesAsync(fileId.Value, cancellationToken);
            // The store gives no result code for id lookups, so 0 or 1 is chosen from the found
            // flag.
            return (byId.Item1, byId.Item1 ? (ErrorInfo)0 : (ErrorInfo)1, byId.Item2);
        }

        /// <summary>
        /// Converts the placeholder into a regular file or folder.
        /// </summary>
        /// <param name="safeHandle">File handle.</param>
        protected internal static void RevertPlaceholder(SafeFileHandle safeHandle)
        {
            CldApi.CfRevertPlaceholder((NativeHandle)safeHandle, CldApi.RevertFlags.None, IntPtr.Zero).ThrowIfFailed(null);
        }

        /// <summary>
        /// Converts this placeholder into a regular file or folder.
        /// </summary>
        internal async Task RevertPlaceholderAsync()
        {
            using (var safeHandle = WindowsFileSystemItem.OpenFile(Path, FileApi.AccessSettings.WritePlaceholder, FileMode.Open, FileShare.Delete | FileShare.Read | FileShare.Write))
            {
                RevertPlaceholder(safeHandle.SafeHandle);
            }
        }

        /// <summary>
        /// Returns the file or folder placeholder state.
        /// </summary>
        /// <param name="handle">File handle.</param>
        /// <returns>Operation details. See <see cref="GalsaZa.FileSystem.Windows.PlaceholderState"/> for states description.</returns>
        static internal PlaceholderState GetPlaceholderStateHandle(SafeFileHandle handle)
        {
            FileApi.FILE_ATTRIBUTE_TAG_INFO tagInfo = FileApi.GetFileInformation<FileApi.FILE_ATTRIBUTE_TAG_INFO>((NativeHandle)handle, FileApi.FileInfoClass.AttributeTagInfo);
            // A zero reparse tag throws only if the last Win32 error reports a failure; otherwise
            // the state is still computed.
            if (tagInfo.ReparseTag == 0)
            {
                ((ErrorInfo)WindowsApi.Win32Error.GetLastError()).ThrowIfFailed(null);
            }

            PlaceholderState state;
            IntPtr placeholderInfoPointer = IntPtr.Zero;
            try
            {
                // The tag information is copied to unmanaged memory because the native state call
                // reads it through a pointer.
                placeholderInfoPointer = MarshalHelper.ToPointer(tagInfo, Marshal.AllocHGlobal, out int size, 0);
                state = PlaceholderNative.GetPlaceholderState(placeholderInfoPointer, FileApi.FileInfoClass.AttributeTagInfo);
                if ((state & PlaceholderState.Invalid) != PlaceholderState.NoStates)
                {
                    ((ErrorInfo)WindowsApi.Win32Error.GetLastError()).ThrowIfFailed(null);
                }
            }
            finally
            {
                // The buffer is freed even when the state call or the error check throws.
                Marshal.FreeHGlobal(placeholderInfoPointer);
            }
            return state;
        }

        /// <summary>
        /// Determines the file or folder placeholder state: regular file or folder, online file or folder, placeholder file or folder, etc.
        /// Use data returned from this method with care. It may change anytime.
        /// </summary>
        /// <param name="handle">File handle.</param>
        /// <param name="state">The state of the placeholder if the operation succeeded or <b>null</b> if the operation failed.</param>
        /// <param name="hr">The result code.</param>
        /// <returns><b>True</b> if the operation succeeded, <b>false</b> if it failed.</returns>
        static internal bool TryGetPlaceholderStateHandle(SafeFileHandle handle, out PlaceholderState? state, out ErrorInfo hr)
        {
            hr = (ErrorInfo)0;

            if (PlaceholderNative.TryGetFileInformation((NativeHandle)handle, FileApi.FileInfoClass.AttributeTagInfo, out FileApi.FILE_ATTRIBUTE_TAG_INFO tagInfo, out hr))
            {
                // A zero tag with a successful last error continues to compute the state.
                if (tagInfo.ReparseTag == 0)
                {
                    hr = WindowsApi.Win32Error.GetLastError().ToErrorInfo();
                    if (hr.Failed())
                    {
                        state = null;
                        return false;
                    }
                }
            }
            else
            {
                // Without the tag information there is nothing to compute the state from.
                state = null;
                return false;
            }

            IntPtr placeholderInfoPointer = IntPtr.Zero;
            try
            {
                try
                {
                    placeholderInfoPointer = MarshalHelper.ToPointer(tagInfo, Marshal.AllocHGlobal, out int size, 0);
                    state = PlaceholderNative.GetPlaceholderState(placeholderInfoPointer, FileApi.FileInfoClass.AttributeTagInfo);
                    if ((state & PlaceholderState.Invalid) != PlaceholderState.NoStates)
                    {
                        hr = WindowsApi.Win32Error.GetLastError().ToErrorInfo();
                        if (hr.Failed())
                        {
                            state = null;
                            return false;
                        }
                    }
                }
                catch
                {
                    // Any exception in marshaling or the native call becomes failure code 1.
                    hr = (ErrorInfo)1;
                    state = null;
                    return false;
                }
            }
            finally
            {
                Marshal.FreeHGlobal(placeholderInfoPointer);
            }
            return true;
        }

        /// <summary>
        /// Returns the file or folder placeholder state: regular file or folder, offline file or folder, placeholder file or folder, etc.
        /// Use data returned from this method with care. It may change anytime.
        /// </summary>
        /// <param name="path">Path to file or folder.</param>
        /// <returns>Operation details. See <see cref="GalsaZa.FileSystem.Windows.PlaceholderState"/> for states description.</returns>
        static internal PlaceholderState GetPlaceholderStateByPath(string path)
        {
            using (var safeHandle = WindowsFileSystemItem.OpenFile(path, FileApi.AccessSettings.ReadAttributes, FileMode.Open, FileShare.Delete | FileShare.Read | FileShare.Write))
            {
                return GetPlaceholderStateHandle(safeHandle.SafeHandle);
            }
        }

        /// <summary>
        /// Determines the file or folder placeholder state: regular file or folder, online file or folder, placeholder file or folder, etc.
        /// Use data returned from this method with care. It may change anytime.
        /// </summary>
        /// <param name="path">Path to file or folder.</param>
        /// <param name="state">The state of the placeholder if the operation succeeded or <b>null</b> if the operation failed.</param>
        /// <returns><b>True</b> if the operation succeeded, <b>false</b> if it failed.</returns>
        static internal bool TryGetPlaceholderState(string path, out PlaceholderState? state)
        {
            // Unlike the other Try methods this one gives no result code; the handle is always
            // released in finally.
            SafeFileHandle safeHandle = null;
            try
            {
                if (WindowsFileSystemItem.TryOpenHandle(path, FileApi.AccessSettings.ReadAttributes, FileMode.Open, FileShare.Delete | FileShare.Read | FileShare.Write, out safeHandle))
                {
                    ErrorInfo result;
                    if (TryGetPlaceholderStateHandle(safeHandle, out state, out result))
                    {
                        return true;
                    }
                }
            }
            finally
            {
                safeHandle?.Close();
                safeHandle?.Dispose();
            }
            state = null;
            return false;
        }

        /// <summary>
        /// Determines the file or folder placeholder state.
        /// </summary>
        /// <param name="path">Path to file or folder.</param>
        /// <param name="state">The state of the placeholder if the operation succeeded or <b>null</b> if the operation failed.</param>
        /// <param name="hr">The result code.</param>
        /// <returns><b>True</b> if the operation succeeded, <b>false</b> if it failed.</returns>
        static internal bool TryGetPlaceholderStateByPath(string path, out PlaceholderState? state, out ErrorInfo hr)
        {
            using (SafeFileHandle safeHandle = WindowsFileSystemItem.OpenHandle(path, FileApi.AccessSettings.ReadAttributes, FileMode.Open, FileShare.Delete | FileShare.Read | FileShare.Write, out hr))
            {
                if (!safeHandle.IsInvalid)
                {
                    if (TryGetPlaceholderStateHandle(safeHandle, out state, out hr))
                    {
                        return true;
                    }
                }
            }
            state = null;
            return false;
        }

        /// <summary>
        /// Converts the metadata into the native placeholder metadata.
        /// </summary>
        /// <param name="metadata">File or folder metadata.</param>
        static internal CldApi.PlaceholderMetadataNative ToNativeMetadata(IMetadata metadata)
        {
            // Throws for null or for metadata that is neither file nor folder metadata.
            ValidateMetadata(metadata);
            CldApi.PlaceholderMetadataNative nativeMetadata = new CldApi.PlaceholderMetadataNative
            {
                FileSize = metadata is IFolderMetadata ? 0 : (metadata as IFileMetadata).Length.Value,
                BasicInfo = new FileApi.BasicFileInfo
                {
                    FileAttributes = (CreateOptions)metadata.Attributes.Value,
                    CreationTime = FileTimeConverter.ToFileTime(metadata.CreationTime.Value),
                    LastWriteTime = FileTimeConverter.ToFileTime(metadata.LastWriteTime.Value),
                    LastAccessTime = FileTimeConverter.ToFileTime(metadata.LastAccessTime.Value),
                    ChangeTime = FileTimeConverter.ToFileTime(metadata.ChangeTime.Value)
                }
            };

            // The Directory bit is forced to match the metadata type, whatever the incoming
            // attributes say.
            if (metadata is IFolderMetadata)
            {
                nativeMetadata.BasicInfo.FileAttributes |= CreateOptions.Directory;
            }
            else if (metadata is IFileMetadata)
            {
                nativeMetadata.BasicInfo.FileAttributes &= ~CreateOptions.Directory;
            }
            return nativeMetadata;
        }

        /// <summary>
        /// Builds the data needed to create a placeholder from the metadata.
        /// </summary>
        /// <param name="useRemoteStorage">Specifies if the remote storage is used.</param>
        /// <param name="parentId">Identifier of the parent folder.</param>
        /// <param name="metadata">File or folder metadata.</param>
        /// <returns>Placeholder creation data, pinned handle of the file identity and the file identity.</returns>
        static internal async Task<(CldApi.CreatePlaceholderInfo, GCHandle, byte[])> BuildNativeMetadataAsync(bool useRemoteStorage, ulong parentId, IMetadata metadata)
        {
            ValidateMetadata(metadata);
            // The name is checked because it becomes the placeholder's relative file name under
            // the parent.
            if (string.IsNullOrEmpty(metadata.Name))
            {
                throw new ArgumentNullException(StringTable.DecodedText294());
            }
            if (metadata.Name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) != -1)
            {
                throw new ArgumentException(StringTable.DecodedText295() + metadata.Name + StringTable.DecodedText296() + string.Join<char>(StringTable.DecodedText297(), System.IO.Path.GetInvalidFileNameChars()));
            }

            byte[] fileIdentity = RemoteItemInfo.FromMetadata(metadata, useRemoteStorage, parentId).Serialize();
            // The identity is pinned so its address stays valid while the native create call uses
            // it. The caller receives the handle and must free it afterwards.
            GCHandle identityHandle = GCHandle.Alloc(fileIdentity, GCHandleType.Pinned);
            IntPtr identityPointer = identityHandle.AddrOfPinnedObject();

            CldApi.CreatePlaceholderInfo placeholderInfo = new CldApi.CreatePlaceholderInfo
            {
                FileIdentity = identityPointer,
                FileIdentityLength = (uint)fileIdentity.Length,
                RelativeFileName = metadata.Name,
                Flags = CldApi.PlaceholderCreateFlags.MarkInSync,
                FsMetadata = ToNativeMetadata(metadata)
            };
            return (placeholderInfo, identityHandle, fileIdentity);
        }

        /// <summary>
        /// Returns the items that are not filtered out by the engine.
        /// </summary>
        /// <param name="engine">Virtual drive engine.</param>
        /// <param name="parentPath">Path to the parent folder.</param>
        /// <param name="items">Metadata of the items.</param>
        /// <param name="operationType">Operation type.</param>
        /// <param name="cancellationToken">Optional <see cref="System.Threading.CancellationToken"/> to cancel the operation.</param>
        static internal async Task<IMetadata[]> FilterMetadataAsync(EngineWindows engine, string parentPath, IMetadata[] items, OperationType operationType, CancellationToken cancellationToken = default)
        {
            // The engine acts as the filter for incoming items.
            IFileSystemFilter filter = engine;
            IList<IMetadata> result = new List<IMetadata>();
            foreach (IMetadata metadata in items)
            {
                // On cancellation the items accepted so far are returned rather than an empty
                // array.
                if (cancellationToken.IsCancellationRequested)
                {
                    return result.ToArray();
                }

                string itemPath = System.IO.Path.Combine(parentPath, metadata.Name);
                // The type comes from the kind of metadata, so a file's metadata without
                // attributes is still a file.
                FileSystemItemType itemType = metadata is IFileMetadata ? FileSystemItemType.File : FileSystemItemType.Folder;
                PlaceholderItem placeholder = engine.Placeholders.GetItemOfType(itemPath, itemType);
                WindowsOperationContextBase context = new WindowsOperationContextBase(metadata.RemoteStorageItemId, placeholder.Properties);
                // Items for which the filter returns true are dropped; order of the rest is kept.
                bool filtered = await filter.FilterAsync(SyncDirection.Incoming, operationType, itemPath, itemType, null, context);
                if (!filtered)
                {
                    result.Add(metadata);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Validates the file or folder metadata.
        /// </summary>
        /// <param name="metadata">File or folder metadata.</param>
        protected internal static void ValidateMetadata(IMetadata metadata)
        {
            if (metadata == null) throw new ArgumentNullException(StringTable.DecodedText44());
            if (!(metadata is IFileMetadata) && !(metadata is IFolderMetadata))
            {
                throw new ArgumentException(StringTable.DecodedText45(), StringTable.DecodedText44());
            }
        }

        /// <summary>
        /// Converts the Win32 error into the matching exception and throws it.
        /// </summary>
        /// <param name="ex">Win32 exception.</param>
        protected internal static void ProcessWin32Exception(Win32Exception ex)
        {
            // Native error 377 becomes ConflictException, 802 becomes BlockedException and 183
            // becomes ExistsException.
            if (ex.NativeErrorCode == 377)
            {
                throw new ConflictException(default(Modified), ex.Message, ex);
            }
            if (ex.NativeErrorCode == 802)
            {
                throw new BlockedException(ex.Message, ex);
            }
            if (ex.NativeErrorCode == 183)
            {
                throw new ExistsException(ex.Message, ex);
            }
            // Other errors are rethrown with their original stack trace.
            ExceptionDispatchInfo.Capture(ex).Throw();
        }

        /// <summary>
        /// Determines if the metadata differs from the local file or folder.
        /// </summary>
        /// <param name="metadata">File or folder metadata.</param>
        internal bool IsMetadataChanged(IMetadata metadata)
        {
            // Null metadata counts as changed.
            if (metadata == null)
            {
                return true;
            }

            try
            {
                // When the remote side gives a metadata ETag, only the stored ETag is compared and
                // all other checks are skipped.
                if (!string.IsNullOrEmpty(metadata.MetadataETag))
                {
                    string eTag = Properties.GetMetadataETag();
                    if (eTag != metadata.MetadataETag)
                    {
                        return true;
                    }
                    return false;
                }

                string name = System.IO.Path.GetFileName(Path);
                // Name comparison ignores case.
                if (!string.Equals(name, metadata.Name, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                if (this is PlaceholderFile && metadata is IFileMetadata fileMetadata)
                {
                    if (IsLengthChanged(fileMetadata))
                    {
                        return true;
                    }
                }
                if (AreTimesChanged(metadata))
                {
                    return true;
                }
                if (AreAttributesChanged(metadata))
                {
                    return true;
                }
                if (ArePropertiesChanged(metadata))
                {
                    return true;
                }
                return false;
            }
            catch
            {
                // Any error while comparing counts as changed, so a failed check leads to an
                // update rather than a missed one.
                return true;
            }
        }

        private bool IsLengthChanged(IFileMetadata metadata)
        {
            try
            {
                if (!(this is PlaceholderFile))
                {
                    return false;
                }
                FileInfo fileInfo = new FileInfo(Path);
                return fileInfo.Length != metadata.Length;
            }
            catch
            {
                return true;
            }
        }

        private bool AreTimesChanged(IMetadata metadata)
        {
            try
            {
                FileInfo fileInfo = new FileInfo(Path);
                DirectoryInfo directoryInfo = new DirectoryInfo(Path);
                bool isFile = File.Exists(Path);
                if (metadata.CreationTime.HasValue)
                {
                    DateTime creationTime = isFile ? fileInfo.CreationTime : directoryInfo.CreationTime;
                    // Times more than one second apart count as changed, which allows for file
                    // systems that round stored times.
                    if (Math.Abs(((DateTimeOffset)creationTime - metadata.CreationTime.Value.ToLocalTime()).TotalSeconds) > 1)
                    {
                        return true;
                    }
                }
                if (metadata.LastWriteTime.HasValue)
                {
                    DateTime lastWriteTime = isFile ? fileInfo.LastWriteTime : directoryInfo.LastWriteTime;
                    if (Math.Abs(((DateTimeOffset)lastWriteTime - metadata.LastWriteTime.Value.ToLocalTime()).TotalSeconds) > 1)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                return true;
            }
        }

        private bool AreAttributesChanged(IMetadata metadata)
        {
            try
            {
                FileAttributes attributes = File.GetAttributes(Path);
                // Only the Hidden and ReadOnly attributes are compared; all others are ignored.
                FileAttributes mask = FileAttributes.Hidden | FileAttributes.ReadOnly;
                FileAttributes localAttributes = attributes & mask;
                if (!metadata.Attributes.HasValue)
                {
                    // Missing remote attributes count as changed only if Hidden or ReadOnly is set
                    // locally.
                    return localAttributes != 0;
                }
                FileAttributes remoteAttributes = metadata.Attributes.Value & mask;
                return localAttributes != remoteAttributes;
            }
            catch
            {
                return true;
            }
        }

        private bool ArePropertiesChanged(IMetadata metadata)
        {
            try
            {
                if (metadata.Properties == null || metadata.Properties.Count == 0)
                {
                    // With no remote properties, any local property counts as a change.
                    return Properties.Keys.Count > 0;
                }

                foreach (string key in metadata.Properties.Keys)
                {
                    if (Properties.TryGetValue(key, out IDataItem localValue))
                    {
                        ItemPropertyValue remoteValue = new ItemPropertyValue();
                        remoteValue.SetValue(metadata.Properties[key]);
                        if (!localValue.Equals(remoteValue))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }

                // Local keys missing from the remote set also count as a change, so both
                // directions are checked.
                foreach (string key in Properties.Keys)
                {
                    if (!metadata.Properties.ContainsKey(key))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Whether the item is pinned but not on the disk: a file's content, or a folder's children
        /// not all listed.
        /// </summary>
        internal bool TryHydrationRequired(out bool? hydrationRequired)
        {
            hydrationRequired = null;
            if (!WindowsFileSystemItem.TryGetAttributes(Path, out FileAttributes? attributes))
            {
                return false;
            }
            // FILE_ATTRIBUTE_PINNED and offline.
            hydrationRequired = (attributes.Value & (FileAttributes)0x00080000) != 0 && (attributes.Value & FileAttributes.Offline) != 0;
            return true;
        }

        /// <summary>
        /// Reads whether the item still has to be created in the remote storage: true for a local
        /// item that is not a placeholder or holds no remote id.
        /// </summary>
        internal (bool, bool?, ErrorInfo) GetCreateState()
        {
            if (!TryGetIsPlaceholderByPath(Path, out bool? isPlaceholder, out ErrorInfo hr))
            {
                return (false, null, hr);
            }
            if (isPlaceholder != true)
            {
                return (true, true, hr);
            }
            if (!TryGetRemoteIdInternal(out byte[] remoteStorageItemId, out hr))
            {
                return (false, null, hr);
            }
            return (true, remoteStorageItemId == null || remoteStorageItemId.Length == 0, hr);
        }

        /// <summary>
        /// Writes remote metadata into the placeholder: times and attributes, remote id and ETags.
        /// An item with local changes not yet sent is not overwritten and reports a conflict.
        /// </summary>
        internal OperationResult SetMetadata(IMetadata metadata, bool metadataModified)
        {
            if (!TryGetInSyncWithError(out bool? inSync, out ErrorInfo hr))
            {
                return FailedOperationResult.Create(hr, 0, null, OperationStatus.Failed);
            }
            if (inSync != true)
            {
                return new OperationResult(OperationStatus.Conflict);
            }
            long usn = 0;
            if (metadataModified && !UpdatePlaceholderMetadata(true, metadata, ref usn, out hr))
            {
                return FailedOperationResult.Create(hr, 0, null, OperationStatus.Failed);
            }
            byte[] remoteStorageItemId = GetRemoteStorageItemId();
            if (metadata.RemoteStorageItemId != null && (remoteStorageItemId == null || !metadata.RemoteStorageItemId.AsSpan().SequenceEqual(remoteStorageItemId)))
            {
                SetRemoteStorageItemId(metadata.RemoteStorageItemId);
            }
            Properties.AddOrUpdate(PlaceholderCustomData.MetadataETagKey, metadata.MetadataETag);
            if (metadata is IFileMetadata fileMetadata)
            {
                Properties.AddOrUpdate(PlaceholderCustomData.ContentETagKey, fileMetadata.ContentETag);
            }
            return OperationResult.Success(1);
        }

        private bool UpdatePlaceholderMetadata(bool inSync, IMetadata metadata, ref long usn, out ErrorInfo hr)
        {
            hr = (ErrorInfo)1;
            CldApi.PlaceholderFlags flags = CldApi.PlaceholderFlags.None;
            // This method always either sets or clears in-sync; it never leaves the state
            // unchanged.
            if (inSync)
            {
                flags |= CldApi.PlaceholderFlags.MarkInSync;
            }
            else
            {
                flags |= CldApi.PlaceholderFlags.ClearInSync;
            }

            if (!WindowsFileSystemItem.TryGetAttributes(Path, out FileAttributes? attributes))
            {
                return false;
            }

            FileAttributes? readOnly = attributes & FileAttributes.ReadOnly;
            CldApi.PlaceholderMetadataNative nativeMetadata = ToNativeMetadata(metadata);
            // The local ReadOnly bit is kept so the update does not clear it.
            nativeMetadata.BasicInfo.FileAttributes |= (CreateOptions)readOnly.Value;

            // A read-only item cannot be opened for generic write, so only attribute write access
            // is asked for in that case.
            FileApi.AccessSettings access = (attributes & FileAttributes.ReadOnly) != 0 ? FileApi.AccessSettings.WriteAttributes : FileApi.AccessSettings.GenericWrite;
            using (SafeFileHandle safeHandle = WindowsFileSystemItem.OpenHandle(Path, access, FileMode.Open, FileShare.Delete | FileShare.Read | FileShare.Write, out hr))
            {
                hr = CldApi.CfUpdatePlaceholder((NativeHandle)safeHandle, ref nativeMetadata, IntPtr.Zero, 0, null, 0, flags, ref usn, IntPtr.Zero);
            }
            return hr.Succeeded();
        }
    }
}

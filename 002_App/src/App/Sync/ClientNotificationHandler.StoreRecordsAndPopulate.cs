/*
 * Records item identity, records moves and renames, and fills folder listings for the platform.
 * The partial class shares the state these methods use: itemPath, fileSystemItem, placeholder and
 * engine. StoreIdentityAsync writes the context's identity data only when that identity is not yet
 * stored. RecordMoveAsync updates the stored entry first and then the placeholder on disk.
 * PopulateAsync lists a remote folder's children between a before-change event and an after-change
 * event, merging each step's result into one OperationResult.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App.Storage;
using FileSystemCache;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;
using Localization;

namespace App.Sync
{

    /// <summary>
    /// Sync callbacks implementation.
    /// </summary>
    internal partial class ClientNotificationHandler : ClientNotificationBase, GalsaZa.FileSystem.Windows.IClientNotifications
    {

        /// <summary>
        /// Returns without writing on cancellation, on a missing context or missing identity data,
        /// or when ItemExists reports the identity as already stored, so a repeated call for a
        /// stored identity writes nothing.
        /// </summary>
        internal async Task StoreIdentityAsync(IWindowsOperationContext context, CancellationToken cancellationToken, string logPrefix)
        {
            if (cancellationToken.IsCancellationRequested)
                return;

            if (context?.FileIdentityData == null)
                return;

            // The identity key combines the item type, context.FileId, the id resolved for the
            // directory part of itemPath, and the file name part of itemPath.
            ulong parentId = ParentIdResolver.GetFileId(Path.GetDirectoryName(itemPath));
            string itemName = Path.GetFileName(itemPath);
            // Anything that is not an IFile, including a null fileSystemItem, is keyed as a
            // folder.
            FileSystemItemType itemType = fileSystemItem is IFile ? FileSystemItemType.File : FileSystemItemType.Folder;
            ItemIdentity identity = new ItemIdentity(itemType, context.FileId, parentId, itemName);

            if (engine.FileSystemAccessor.ItemExists(identity))
                return;

            logger.LogDebug(logPrefix + StringTable.DecodedText529(), itemPath, null, context);
            await engine.FileSystemAccessor.WriteItemAsync(identity, context.FileIdentityData, cancellationToken);
        }

        /// <summary>
        /// The item type comes from the placeholder field, not from the arguments. Files are
        /// recorded through RenameEntryAsync with the serialized item info, and folders through
        /// SaveFolderEntryAsync. Each failed placeholder call returns a failed result with
        /// Exception status.
        /// </summary>
        internal async Task<OperationResult> RecordMoveAsync(ulong newParentId, string path, ulong fileId, string newName, ulong? oldParentId, string oldName, CancellationToken cancellationToken)
        {
            OperationResult result = new OperationResult(OperationStatus.Success, 0, null, null, null);
            RemoteItemInfo itemInfo = placeholder;
            FileSystemItemType itemType = itemInfo.ItemType;
            // A trailing separator is trimmed, so "C:\a\b\" becomes "C:\a\b" before it is stored
            // and passed to the placeholder calls.
            path = path.TrimEnd(Path.DirectorySeparatorChar);

            if (cancellationToken.IsCancellationRequested)
                return result.SetFailed(OperationStatus.Cancelled, null);

            if (itemType == FileSystemItemType.File)
            {
                // The new parent and name are set before Serialize() and TrySetRemoteIdByPath, so
                // both the stored entry and the placeholder carry them.
                itemInfo.ParentId = newParentId;
                itemInfo.Name = newName;
                // oldParentId.Value throws when oldParentId is null, so files must be called with an
                // old parent id.
                await engine.FileSystemAccessor.RenameEntryAsync(fileId, oldParentId.Value, oldName, newParentId, newName, path, itemInfo.Serialize(), cancellationToken);

                if (!PlaceholderFile.GetPlaceholder(path, out FileDataSizeInfo sizeInfo, out WindowsApi.ErrorInfo errorInfo))
                {
                    result = FailedOperationResult.Create(errorInfo, 0, StringTable.DecodedText531(), OperationStatus.Exception);
                    return result;
                }

                // The last flag passed below is true only when the placeholder reports no modified
                // data. For example, a ModifiedDataSize of 0 gives true and 4096 gives false.
                bool hasModifiedData = sizeInfo.ModifiedDataSize > 0;
                if (!PlaceholderItem.TrySetRemoteIdByPath(path, itemInfo, out WindowsApi.ErrorInfo placeholderError, !hasModifiedData, cancellationToken))
                {
                    result = FailedOperationResult.Create(placeholderError, 0, StringTable.DecodedText532(), OperationStatus.Exception);
                    return result;
                }
            }
            else
            {
                await engine.FileSystemAccessor.SaveFolderEntryAsync(fileId, newParentId, newName, path, cancellationToken);

                if (!PlaceholderItem.TrySetInSyncByPath(path, true, out WindowsApi.ErrorInfo itemError))
                {
                    result = FailedOperationResult.Create(itemError, 0, StringTable.DecodedText533(), OperationStatus.Exception);
                    return result;
                }
            }

            // Success is reported with a count of 1 for the single moved item.
            return result.SetSucess(1, null);
        }

        /// <summary>
        /// The outer finally raises the after-change event on every exit path, including early
        /// returns and caught exceptions. It reports whatever result has been reached by then.
        /// </summary>
        internal async Task<OperationResult> PopulateAsync(string pattern, IOperationContext operationContext, ContentReader listingContext, CancellationToken cancellationToken)
        {
            OperationResult result = new OperationResult(OperationStatus.Success, 0, null, null, null);
            PlaceholderFolder folder = null;
            RemoteItemInfo itemInfo = null;

            try
            {
                try
                {
                    folder = engine.Placeholders.GetFolder(itemPath);
                    itemInfo = GetPlaceholder();

                    // When no placeholder info exists, a null remote id is passed.
                    IFileSystemItem item = await engine.GetFileSystemItemAsync(itemInfo?.RemoteStorageItemId, FileSystemItemType.Folder, new ContextWindows(itemPath), engine.Logger);
                    // A non-folder item throws here, and the catch below turns that into an
                    // exception result.
                    if (!(item is IFolder))
                        throw new NotImplementedException(typeof(IFolder).Name ?? StringTable.DecodedText111());

                    ItemsChangeBeforeEventArgs beforeArgs = new ItemsChangeBeforeEventArgs(SyncDirection.Incoming, OperationType.Populate, itemPath, FileSystemItemType.Folder, new IMetadata[0], logger.ComponentName, itemInfo?.RemoteStorageItemId, engine, null, operationContext, listingContext, OperationSource.Platform);
                    beforeArgs.Parent = new ChangeEventItem(
                                    itemInfo?.RemoteStorageItemId,
                                    itemPath,
                                    FileSystemItemType.Folder,
                                    null,
                                    null, folder?.Properties);

                    // A handler of the before event can stop the listing by returning a failed
                    // result. The after event still fires with that result.
                    result = await engine.OnItemsChangingAsync(beforeArgs);
                    if (!result.IsSuccess)
                    {
                        return result;
                    }

                    await ((IFolder)item).GetChildrenAsync(pattern, operationContext, listingContext, cancellationToken);

                    result.Merge(listingContext.Result);
                    if (!result.IsSuccess)
                    {
                        return result;
                    }

                    // The listing can report success in its Result and still carry an error in its
                    // helper state. That error is wrapped into a result with Exception status.
                    if (!((ResultContextHelper)listingContext).HasSucceeded())
                    {
                        result = FailedOperationResult.Create(((ResultContextHelper)listingContext).GetError(), 0, null, OperationStatus.Exception);
                        return result;
                    }

                    // Incoming pooling sync runs only when the listing result is still successful
                    // and GetIsEmptyFolder() returns false.
                    if (listingContext.Result.IsSuccess && !listingContext.GetIsEmptyFolder())
                    {
                        IEnumerable<IMetadata> children = listingContext.GetChildren();
                        // Entries currently on disk under itemPath are compared with the listed
                        // children.
                        OperationResult poolingResult = await IncomingPoolingSync.SetDeleteFilter(Directory.EnumerateFileSystemEntries(itemPath), children, engine, logger, cancellationToken);
                        result.Merge(poolingResult);
                    }

                    return result;
                }
                catch (Exception ex)
                {
                    // The exception is stored in the result instead of being rethrown, so the
                    // caller gets the result and the after event reports it.
                    result.SetException(ex, null);
                }
            }
            finally
            {
                // The after event carries the final result and the children gathered by
                // listingContext up to the point of exit.
                ItemsChangeAfterEventArgs afterArgs = new ItemsChangeAfterEventArgs(result, SyncDirection.Incoming, OperationType.Populate, itemPath, FileSystemItemType.Folder, listingContext.GetChildren().ToArray(), logger.ComponentName, itemInfo?.RemoteStorageItemId, engine, null, operationContext, listingContext, OperationSource.Platform);
                afterArgs.Parent = new ChangeEventItem(
                                itemInfo?.RemoteStorageItemId,
                                itemPath,
                                FileSystemItemType.Folder,
                                null,
                                null, folder?.Properties);

                await engine.OnItemsChangedAsync(afterArgs);
            }

            // Reached only after the catch has recorded an exception.
            return result;
        }

        #region HelperMethods

        /// <summary>
        /// Loads fileSystemItem from the placeholder's remote id on the first call and reuses it on
        /// later calls. Returns null when the item is not an IFileSystemItemWindows.
        /// </summary>
        private async Task<IFileSystemItemWindows?> GetItemAsync()
        {
            if (fileSystemItem is null)
            {
                RemoteItemInfo itemInfo = GetPlaceholder();
                fileSystemItem = await engine.GetFileSystemItemAsync(itemInfo?.RemoteStorageItemId, itemInfo.ItemType, new ContextWindows(itemPath), logger);
            }

            return fileSystemItem as IFileSystemItemWindows;
        }

        #endregion
    }
}

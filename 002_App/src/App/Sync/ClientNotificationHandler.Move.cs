/*
 * Handles outgoing moves that the shell asks for on the current item, in two steps: MoveToAsync
 * for the move request and MoveToCompletionAsync for its completion. Each step checks for
 * cancellation, asks the engine's filter, and holds a primary queue slot from the operation
 * tracker while it does the work. It raises an items-changing event that can stop the move, then
 * hands the move to the item's own method. A target folder that the engine does not count as this
 * drive turns the move into a delete. Both steps read itemPath, placeholder, engine and logger,
 * and raise OnItemsChangedAsync in a finally block once their argument checks pass.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;
using App.Storage;
using FileSystemCache;
using Localization;
using Native;

namespace App.Sync
{
    internal partial class ClientNotificationHandler : ClientNotificationBase, IClientNotifications
    {
        /// <summary>
        /// Gets its result through a chain of early exits. Each exit stores its outcome in result,
        /// and some also store it in operationResult, which the finally block reports.
        /// </summary>
        internal async Task<OperationResult> MoveToAsync(string targetPath, byte[] targetFolderId,
            ulong? fileId, ulong? parentId, string name,
            IWindowsOperationContext operationContext, Native.ConfirmationResultContext confirmation, CancellationToken token)
        {
            // These checks run before the try, so a null argument throws to the caller and no
            // after-event is raised.
            if (operationContext is null) throw new ArgumentNullException(nameof(operationContext));
            if (confirmation is null) throw new ArgumentNullException(nameof(confirmation));

            string path = itemPath;
            FileSystemItemType? fileSystemItemType = null;
            // Starts as Failed with count 0. This is the value handed to the after-event, and
            // paths written as result = operationResult = ... replace it.
            OperationResult operationResult = new OperationResult(OperationStatus.Failed, 0, null, null, null);
            OperationResult result = null;

            try
            {
                try
                {
                    // Cancellation is checked only here, before filtering. Later awaited calls get
                    // the token themselves.
                    if (token.IsCancellationRequested)
                    {
                        result = operationResult.SetFailed(OperationStatus.Cancelled, null);
                        return result;
                    }

                    // TryGetItemType fills fileSystemItemType. On failure the result is an
                    // Exception status with a localized message, and the after-event gets a null
                    // item type.
                    if (!TryGetItemType(out fileSystemItemType))
                    {
                        result = operationResult = new OperationResult(OperationStatus.Exception, 0, StringTable.DecodedText535(), null, null);
                        return result;
                    }

                    // A true result means the move is excluded: the result is marked filtered with
                    // the context's filter, and no item is loaded or moved.
                    if (await engine.FilterAsync(SyncDirection.Outgoing, OperationType.Move, path, fileSystemItemType.Value, targetPath, operationContext))
                    {
                        result = operationResult.SetFiltered(operationContext.Filter);
                        return result;
                    }

                    // The slot is held while the item is loaded, the changing event runs and the
                    // item moves. The using block releases it before the confirmation is
                    // inspected.
                    using (QueueSlot slot = engine.OperationTracker.AcquirePrimary(token))
                    {
                        IFileSystemItem item = await GetItemAsync();

                        // Only files and folders can be moved. Any other item throws here, and the
                        // outer catch turns that into an exception result.
                        if (!(item is IFile) && !(item is IFolder))
                            throw new NotImplementedException($"{nameof(item)} must implement {nameof(IFile)} or {nameof(IFolder)}.");

                        // For a targetPath of "D:\Other\a.txt" this gives "D:\Other", the folder
                        // that the drive check below tests.
                        string targetFolderPath = System.IO.Path.GetDirectoryName(targetPath);

                        // When the engine does not count the target folder as this drive, the item
                        // is handled by DeleteWithCompletionAsync instead of being moved.
                        if (!engine.IsThisDrivePath(targetFolderPath))
                        {
                            result = operationResult = await DeleteWithCompletionAsync(fileId, parentId, name, operationContext, confirmation, token);
                            return result;
                        }

                        // Runs only after the drive check, so identity is stored only for moves
                        // whose target stays on this drive.
                        await StoreIdentityAsync(operationContext, token, StringTable.DecodedText536());

                        // Listeners can veto the move. A result that is not a success is returned
                        // unchanged, and the item's MoveToAsync is never called.
                        operationResult = await engine.OnItemsChangingAsync(new ItemsChangeBeforeEventArgs(SyncDirection.Outgoing,
                            OperationType.Move,
                            path,
                            fileSystemItemType,
                            new IMetadata[0],
                            logger.ComponentName,
                            placeholder?.RemoteStorageItemId,
                            engine,
                            targetPath,
                            operationContext,
                            confirmation,
                            OperationSource.Shell));
                        if (!operationResult.IsSuccess)
                        {
                            result = operationResult;
                            return result;
                        }

                        await item.MoveToAsync(targetPath, targetFolderId, operationContext, confirmation, token);
                    }

                    // The item reports back through the confirmation context. First the context's
                    // own success is checked, turning its error into a failed result; then the
                    // Result it carries is checked.
                    if (!confirmation.HasSucceeded())
                    {
                        result = operationResult = FailedOperationResult.Create(confirmation.GetError(), 0, null, OperationStatus.Exception);
                        return result;
                    }

                    if (!confirmation.Result.IsSuccess)
                    {
                        result = operationResult = confirmation.Result;
                        return result;
                    }

                    // Reached only when the confirmation succeeded and its Result reports success;
                    // the count is 1.
                    result = operationResult.SetSucess(1, null);
                }
                catch (Exception ex)
                {
                    // Any exception from the steps above, including from event handlers and the
                    // item's move, becomes an exception result instead of propagating.
                    result = operationResult.SetException(ex, null);
                }

                return result;
            }
            finally
            {
                // Runs after every exit inside the outer try, including early returns and caught
                // exceptions. It reports operationResult, not result.
                await engine.OnItemsChangedAsync(new ItemsChangeAfterEventArgs(operationResult,
                    SyncDirection.Outgoing,
                    OperationType.Move,
                    path,
                    fileSystemItemType,
                    new IMetadata[0],
                    logger.ComponentName,
                    placeholder?.RemoteStorageItemId,
                    engine,
                    targetPath,
                    operationContext,
                    confirmation,
                    OperationSource.Shell));
            }
        }

        /// <summary>
        /// Completes a move for the current placeholder. Unlike MoveToAsync, the item type
        /// comes from the placeholder rather than a lookup, so a null placeholder throws before any
        /// event is raised.
        /// </summary>
        internal async Task<OperationResult> MoveToCompletionAsync(string targetPath, byte[] targetFolderId,
            ulong fileId, string newName, ulong newParentId, ulong? oldParentId, string oldName,
            IWindowsMoveContext operationContext, IInSyncResultContext inSyncResult, CancellationToken token)
        {
            if (operationContext is null) throw new ArgumentNullException(nameof(operationContext));
            if (inSyncResult is null) throw new ArgumentNullException(nameof(inSyncResult));
            // Checked before the try, like the arguments above it, because the item type is read
            // from the placeholder just below.
            if (placeholder is null) throw new ArgumentNullException(nameof(placeholder));

            // Starts as Failed with count 0. The same variable is returned and passed to the
            // after-event in the finally block.
            OperationResult result = new OperationResult(OperationStatus.Failed, 0, null, null, null);

            string path = itemPath;
            RemoteItemInfo itemInfo = placeholder;
            // The type is read once from the placeholder, so no type lookup can fail in this
            // method.
            FileSystemItemType fileSystemItemType = itemInfo.ItemType;

            try
            {
                try
                {
                    if (token.IsCancellationRequested)
                        return result.SetFailed(OperationStatus.Cancelled, null);

                    // Uses OperationType.MoveTo, where MoveToAsync uses Move, for both the filter
                    // and the events.
                    if (await engine.FilterAsync(SyncDirection.Outgoing, OperationType.MoveTo, path, fileSystemItemType, targetPath, operationContext))
                        return result.SetFiltered(operationContext.Filter);

                    using (QueueSlot slot = engine.OperationTracker.AcquirePrimary(token))
                    {
                        // The trailing separator is trimmed first. For "D:\Other\Folder\",
                        // GetDirectoryName would return "D:\Other\Folder" without the trim; with
                        // it, it returns "D:\Other".
                        string targetFolderPath = System.IO.Path.GetDirectoryName(targetPath.TrimEnd(System.IO.Path.DirectorySeparatorChar));

                        // A target off this drive is completed as a delete, using the new and old
                        // parent ids and the old name. Here this happens before the item is
                        // loaded.
                        if (!engine.IsThisDrivePath(targetFolderPath))
                        {
                            result = await DeleteCompletionAsync(newParentId, oldParentId, oldName, operationContext, inSyncResult, token);
                            return result;
                        }

                        IFileSystemItemWindows item = await GetItemAsync();

                        if (!(item is IFile) && !(item is IFolder))
                            throw new NotImplementedException($"{nameof(item)} must implement {nameof(IFile)} or {nameof(IFolder)}.");

                        if (engine.FileSystemAccessor.IsActive)
                        {
                            // These checks run only when the file system accessor is active and
                            // the placeholder is a file.
                            if (fileSystemItemType == FileSystemItemType.File)
                            {
                                // These checks apply only to files and only when copying outside
                                // the sync root is allowed, because RecordMoveAsync later needs the
                                // parent id and path.
                                if (itemInfo is null) throw new ArgumentNullException(StringTable.DecodedText538());
                                if (!oldParentId.HasValue) throw new ArgumentNullException(StringTable.DecodedText539());
                                if (string.IsNullOrWhiteSpace(oldName)) throw new ArgumentNullException(StringTable.DecodedText540());
                            }
                        }

                        {
                            // A non-success result from the changing event stops the move before
                            // the item's completion runs.
                            result = await engine.OnItemsChangingAsync(new ItemsChangeBeforeEventArgs(SyncDirection.Outgoing,
                                  OperationType.MoveTo,
                                  path,
                                  fileSystemItemType,
                                  new IMetadata[0],
                                  logger.ComponentName,
                                  placeholder?.RemoteStorageItemId,
                                  engine,
                                  targetPath,
                                  operationContext,
                                  inSyncResult,
                                  OperationSource.Shell));
                            if (!result.IsSuccess)
                                return result;

                            await item.MoveToCompletionAsync(targetPath, targetFolderId, operationContext, inSyncResult, token);
                        }

                        {
                            // Count is set to 1 once the item's completion has run.
                            result.Count = 1;

                            // The checks run in order. The in-sync context's own result is
                            // returned if it failed; otherwise a placeholder that was not marked
                            // in sync yields PlaceholderStateNotSet.
                            if (!inSyncResult.Result.IsSuccess)
                                return result = inSyncResult.Result;

                            if (!inSyncResult.SetInSync)
                                return result.SetFailed(OperationStatus.PlaceholderStateNotSet, null);

                            // With the accessor active, the move is recorded with both the new and
                            // the old parent ids and names. A failed record is returned as the
                            // result.
                            if (engine.FileSystemAccessor.IsActive)
                            {
                                result = await RecordMoveAsync(newParentId, targetPath, fileId, newName, oldParentId, oldName, token);

                                if (!result.IsSuccess)
                                    return result;
                            }
                        }

                        return result.SetSucess(1, null);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from any step, event handlers included, become an exception
                    // result.
                    return result.SetException(ex, null);
                }
            }
            finally
            {
                // Reports the current value of result, whichever exit was taken inside the outer
                // try.
                await engine.OnItemsChangedAsync(new ItemsChangeAfterEventArgs(result,
                   SyncDirection.Outgoing,
                   OperationType.MoveTo,
                   path,
                   fileSystemItemType,
                   new IMetadata[0],
                   logger.ComponentName,
                   placeholder?.RemoteStorageItemId,
                   engine,
                   targetPath,
                   operationContext,
                   inSyncResult,
                   OperationSource.Shell));
            }
        }
    }
}

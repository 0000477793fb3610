/*
 * Runs two operations on the item at this handler's itemPath, each returning an OperationResult
 * instead of throwing. AutoUnlockAsync releases an automatic lock on the item. It works through
 * cancellation, engine, tracker, filter and item checks, then does the unlock inside a primary
 * queue slot. RunItemTypeOperationAsync takes a per-path lease, reads the placeholder's sync state
 * and passes the placeholder to ProcessPlaceholderAsync. Both raise OnItemsChangedAsync from a
 * finally block. The unlock raises it only after work has begun, while the other operation raises
 * it on every exit.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;

using App.Storage;
using FileSystemCache;

namespace App.Sync
{
    internal partial class ClientNotificationHandler : ClientNotificationBase, IClientNotifications
    {
        /// <summary>
        /// The result starts as Success with a count of 0, and each refusal below turns it into a
        /// failure through SetFailed rather than building a new result.
        /// </summary>
        internal async Task<OperationResult> AutoUnlockAsync(FileSystemItemType itemType, IOperationContext context, CancellationToken cancelToken)
        {
            OperationResult result = new OperationResult(OperationStatus.Success, 0, null, null, null);

            if (cancelToken.IsCancellationRequested)
            {
                return result.SetFailed(OperationStatus.Cancelled, null);
            }

            if (!engine.AutoLock)
            {
                return result.SetFailed(OperationStatus.NotSupported, null);
            }

            // This flag decides whether the after-change event is raised. The early refusals above
            // and below it (Cancelled, NotSupported, Conflict, filtered, NotFound, Locked, InUse)
            // return while it is still false, so they raise no event.
            bool changesMade = false;
            try
            {
                try
                {
                    // If the tracker already reports the path as locked, the result is Conflict
                    // before any filter or item lookup runs.
                    if (engine.SyncService.ItemTracker.IsLocked(itemPath))
                    {
                        return result.SetFailed(OperationStatus.Conflict, null);
                    }

                    // Checks whether this operation should be skipped due to matching one of the sync filters.
                    if (await engine.FilterAsync(SyncDirection.Outgoing, OperationType.Unlock, itemPath, itemType, null, context))
                    {
                        return result.SetFiltered(context.Filter);
                    }

                    IFileSystemItem fileItem = await GetItemAsync();
                    if (fileItem == null)
                    {
                        return result.SetFailed(OperationStatus.NotFound, null);
                    }

                    if (!(fileItem is ILock))
                    {
                        return result.SetFailed(OperationStatus.NotSupported, null);
                    }

                    // Only a lock in Auto mode is released here. Any other mode returns Locked and
                    // leaves the lock in place.
                    LockMode lockMode = await ((ILock)fileItem).GetLockModeAsync(context, cancelToken);
                    if (lockMode != LockMode.Auto)
                    {
                        return result.SetFailed(OperationStatus.Locked, null);
                    }

                    if (ChangeGuard.HasConflict(itemPath, logger, context))
                    {
                        return result.SetFailed(OperationStatus.InUse, null);
                    }

                    // The primary slot is held across the before-change event, the second tracker
                    // check, the unlock and the resume. Disposing it releases the slot before
                    // ReleaseIfUnlocked runs.
                    using (QueueSlot lockHandle = engine.OperationTracker.AcquirePrimary(cancelToken))
                    {
                        changesMade = true;
                        // The before-change handlers' result replaces the local one. If they
                        // report failure, that result is returned as is, and the finally block
                        // still raises the after-change event with it.
                        result = await engine.OnItemsChangingAsync(new ItemsChangeBeforeEventArgs(
                            SyncDirection.Outgoing,
                            OperationType.Unlock,
                            itemPath,
                            itemType,
                            new IMetadata[0],
                            logger.ComponentName,
                            placeholder?.RemoteStorageItemId,
                            engine,
                            null,
                            context,
                            null,
                            OperationSource.Engine));

                        if (!result.IsSuccess)
                        {
                            return result;
                        }

                        // The tracker is checked again because the path may have become locked
                        // while the slot was awaited or while the handlers ran.
                        if (engine.SyncService.ItemTracker.IsLocked(itemPath))
                        {
                            return result.SetFailed(OperationStatus.Conflict, null);
                        }

                        // Incoming polling for the path is resumed only after UnlockAsync
                        // completes. If UnlockAsync throws, the resume is skipped and the catch
                        // records the exception.
                        await ((ILock)fileItem).UnlockAsync(context, cancelToken);
                        engine.SyncService.IncomingPooling.ResumeItem(itemPath);
                    }

                    engine.SyncService.ItemTracker.ReleaseIfUnlocked(itemPath);
                    // A count of 1 records the single unlocked item.
                    return result.SetSucess(1L, null);
                }
                catch (Exception ex)
                {
                    // Setting the flag here means an exception raised before the slot was entered,
                    // such as one from the filter or the lock-mode query, still produces an
                    // after-change event.
                    changesMade = true;
                    return result.SetException(ex, null);
                }
            }
            finally
            {
                if (changesMade)
                {
                    await engine.OnItemsChangedAsync(new ItemsChangeAfterEventArgs(
                        result,
                        SyncDirection.Outgoing,
                        OperationType.Unlock,
                        itemPath,
                        itemType,
                        new IMetadata[0],
                        logger.ComponentName,
                        placeholder?.RemoteStorageItemId,
                        engine,
                        null,
                        context,
                        null,
                        OperationSource.Engine));
                }
            }
        }

        /// <summary>
        /// Processes the current placeholder under a per-path lease when its sync state allows it.
        /// The outcome is always reported as a Create on the parent folder.
        /// </summary>
        internal async Task<OperationResult> RunItemTypeOperationAsync(FileSystemItemType itemType, CancellationToken cancelToken)
        {
            OperationResult result = new OperationResult(OperationStatus.Success, 0, null, null, null);
            // This is computed before the try because the finally block reports against the parent
            // folder. For example, an itemPath of C:\Sync\a\b.txt yields C:\Sync\a.
            string folderPath = Path.GetDirectoryName(itemPath);
            // This stays null when the operation ends before the placeholder is loaded, so the
            // after-change event then receives a null context.
            WindowsOperationContextBase operationContext = null;

            try
            {
                try
                {
                    if (cancelToken.IsCancellationRequested)
                    {
                        return result.SetFailed(OperationStatus.Cancelled, null);
                    }

                    // If the lease is not acquired, the operation ends with Conflict. The using
                    // block releases the lease on every exit path, including exceptions.
                    using (ItemAccessLock placeholderLease = engine.ItemLocks.TryLock(itemPath))
                    {
                        if (!placeholderLease.IsAcquired)
                        {
                            return result.SetFailed(OperationStatus.Conflict, null);
                        }

                        PlaceholderItem placeholder = engine.Placeholders.GetItemOfType(itemPath, itemType);
                        operationContext = new WindowsOperationContextBase(null, placeholder.Properties);

                        // When Item1 is false, Item3 is wrapped into a failure result. When Item2
                        // is false, the placeholder is reported as Skipped instead of processed.
                        var stateTuple = await placeholder.GetSyncStateAsync();
                        if (!stateTuple.Item1)
                        {
                            result = FailedOperationResult.Create(stateTuple.Item3, 0L, Localization.StringTable.DecodedText514(), OperationStatus.Success);
                            return result;
                        }

                        if (!stateTuple.Item2.Value)
                        {
                            return result.SetFailed(OperationStatus.Skipped, null);
                        }

                        result = await ProcessPlaceholderAsync(placeholder, operationContext, cancelToken);
                        return result;
                    }
                }
                catch (Exception ex)
                {
                    return result.SetException(ex, null);
                }
            }
            finally
            {
                // This event is raised for every outcome, including Cancelled and Conflict. It is
                // reported as a Create on folderPath with the Folder type, not on the item itself.
                await engine.OnItemsChangedAsync(new ItemsChangeAfterEventArgs(
                    result,
                    SyncDirection.Outgoing,
                    OperationType.Create,
                    folderPath,
                    FileSystemItemType.Folder,
                    new IMetadata[0],
                    logger.ComponentName,
                    this.placeholder?.RemoteStorageItemId,
                    engine,
                    null,
                    operationContext,
                    null,
                    OperationSource.Engine));
            }
        }
    }
}

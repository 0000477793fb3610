/*
 * Runs an outgoing update for one item, then locks, writes and unlocks it through the engine.
 * ValidatePlaceholderAsync opens a shared read handle and reads the item's placeholder state. It
 * returns early for an in-sync placeholder, and for a non-placeholder it checks the remote item's
 * type. It then reads the file size and sync state before calling AutoLockAsync with autoLock
 * false, WriteToRemoteAsync with the size, and AutoUnlockAsync, in that order. Both methods use
 * the partial class's itemPath, engine, logger and placeholder fields. Once their try blocks are
 * entered, both raise an engine after-change event from finally carrying the final result.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;
using App.Storage;
using FileSystemCache;
using Localization;

namespace App.Sync
{
    internal partial class ClientNotificationHandler : ClientNotificationBase, IClientNotifications
    {
        /// <summary>
        /// Returns at the first failing step, so a later step runs only when every earlier check
        /// has passed.
        /// </summary>
        private async Task<OperationResult> ValidatePlaceholderAsync(PlaceholderItem item, IOperationContext operationContext, CancellationToken cancellationToken)
        {
            if (operationContext == null)
            {
                throw new ArgumentNullException(StringTable.DecodedText504());
            }
            // The finally block reports whatever this variable holds when control leaves, which is
            // why several early returns assign to it as well as return.
            OperationResult result = new OperationResult(OperationStatus.Failed, 0L, null, null, null);
            // The type is read once and reused for the lock, unlock and after-change event, so all
            // three describe the item the same way.
            FileSystemItemType itemType = item.GetItemType();
            try
            {
                try
                {
                    // Cancellation is checked before any handle is opened, so a cancelled call
                    // touches no file.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return result.SetFailed(OperationStatus.Cancelled, null);
                    }
                    long fileLength = 0L;
                    WindowsApi.ErrorInfo handleError;
                    // The handle is opened for reading and shares read, write and delete access,
                    // so other open handles on the file do not block it; on failure handleError
                    // carries the OS error.
                    using (SafeFileHandle fileHandle = WindowsFileSystemItem.OpenHandle(itemPath, App.Reflection.FileApi.AccessSettings.Read, FileMode.Open, FileShare.Delete | FileShare.Read | FileShare.Write, out handleError))
                    {
                        if (fileHandle.IsInvalid)
                        {
                            return result = FailedOperationResult.Create(handleError, 0L, StringTable.DecodedText505(), OperationStatus.Failed);
                        }
                        PlaceholderState? placeholderState;
                        WindowsApi.ErrorInfo stateError;
                        // A failure to read the state is reported with Exception status, while a
                        // failed handle open above is reported with Failed.
                        if (!PlaceholderItem.TryGetPlaceholderStateHandle(fileHandle, out placeholderState, out stateError))
                        {
                            return result = FailedOperationResult.Create(stateError, 0L, StringTable.DecodedText506(), OperationStatus.Exception);
                        }
                        // placeholderState is nullable; a null state reads as no states, so the
                        // item is then treated as not a placeholder. Inside the branch below the
                        // state is therefore non-null, and .Value is safe.
                        bool isPlaceholder = (placeholderState.GetValueOrDefault() & PlaceholderState.Placeholder) != PlaceholderState.NoStates;
                        if (isPlaceholder)
                        {
                            // A placeholder already in sync gets NotChanged and goes no further,
                            // so no lock, write or unlock takes place.
                            bool inSync = (placeholderState.Value & PlaceholderState.InSync) != 0;
                            if (inSync)
                            {
                                return result.SetFailed(OperationStatus.NotChanged, null);
                            }
                        }
                        if (!isPlaceholder)
                        {
                            // The item is not a placeholder yet, so the remote item is fetched to
                            // confirm it exists and matches the local type.
                            logger.LogDebug(StringTable.DecodedText507(), itemPath, null, operationContext, null, 522, StringTable.DecodedText508(), StringTable.DecodedText509());
                            (RemoteItemInfo, OperationResult) remoteInfo = await PlaceholderItem.GetRemoteItemAsync(itemPath, engine.FileSystemAccessor, cancellationToken);
                            // The remote lookup's own failure status, such as NotFound or
                            // Cancelled, is passed on unchanged.
                            if (!remoteInfo.Item2.IsSuccess)
                            {
                                return result = result.SetFailed(remoteInfo.Item2.Status, StringTable.DecodedText510());
                            }
                            // A type mismatch, for example a local file whose remote item is a
                            // folder, stops the update with Failed.
                            if (remoteInfo.Item2.IsSuccess && item.GetItemType() != remoteInfo.Item1.ItemType)
                            {
                                return result = result.SetFailed(OperationStatus.Failed, StringTable.DecodedText511());
                            }
                            // Only a Windows operation context receives the remote id; other
                            // context types are left as they are.
                            if (operationContext is WindowsOperationContextBase contextBase)
                            {
                                contextBase.RemoteStorageItemId = remoteInfo.Item1.RemoteStorageItemId;
                            }
                        }
                        // Checked again because the remote lookup above may have taken a while.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return result.SetFailed(OperationStatus.Cancelled, null);
                        }
                        (bool, long?) sizeTuple = await WindowsFileSystemItem.GetFileSizeAsync(fileHandle);
                        if (!sizeTuple.Item1)
                        {
                            return result = FailedOperationResult.Create((WindowsApi.ErrorInfo)1, 0L, StringTable.DecodedText512(), OperationStatus.Exception);
                        }
                        // Kept in a variable declared outside the using block so
                        // WriteToRemoteAsync can use it after the handle is closed.
                        fileLength = sizeTuple.Item2.Value;
                        (bool, bool?, WindowsApi.ErrorInfo) syncInfo = await item.CheckSyncStateAsync();
                        // The first element reports whether the check itself succeeded, and the
                        // third carries the error when it did not.
                        if (!syncInfo.Item1)
                        {
                            return result = FailedOperationResult.Create(syncInfo.Item3, 0L, StringTable.DecodedText513(), OperationStatus.Exception);
                        }
                        // A true sync flag ends the update with InvalidOperation before any lock
                        // is attempted.
                        if (syncInfo.Item2.Value)
                        {
                            return result.SetFailed(OperationStatus.InvalidOperation, null);
                        }
                    }
                    // autoLock is false, so the ChangeGuard check in AutoLockAsync is skipped
                    // on this path. The size and create steps run after the handle above has been
                    // released.
                    result = await AutoLockAsync(itemType, false, operationContext, cancellationToken);
                    // NotFound is what AutoLockAsync returns when the item cannot be obtained.
                    // The size change and create steps are then skipped.
                    if (result.Status == OperationStatus.NotFound)
                    {
                        return result;
                    }
                    // AddResult merges the write outcome into the lock result, and a non-success
                    // stops the call before the unlock.
                    result.AddResult(await WriteToRemoteAsync(fileLength, operationContext, cancellationToken));
                    if (!result.IsSuccess)
                    {
                        return result;
                    }
                    // The unlock runs only when the merged result after the write is a success.
                    result.AddResult(await AutoUnlockAsync(itemType, operationContext, cancellationToken));
                    return result;
                }
                catch (Exception ex)
                {
                    // Exceptions become a result status instead of propagating, and the finally
                    // event still fires.
                    return result.SetException(ex, null);
                }
            }
            finally
            {
                // Raised on every exit from the try, including early returns and caught
                // exceptions; the remote id is null when no placeholder is set.
                await engine.OnItemsChangedAsync(new ItemsChangeAfterEventArgs(result, SyncDirection.Outgoing, OperationType.Update, itemPath, itemType, new IMetadata[0], logger.ComponentName, placeholder?.RemoteStorageItemId, engine, null, operationContext, null, OperationSource.Shell));
            }
        }

        /// <summary>
        /// Performs its checks in order: cancellation, engine auto-lock setting, filter, item
        /// lookup, ILock support, current lock mode, the optional ChangeGuard check and the
        /// before-change event. It locks the item only after all of them pass.
        /// </summary>
        internal async Task<OperationResult> AutoLockAsync(FileSystemItemType itemType, bool autoLock, IOperationContext operationContext, CancellationToken cancellationToken)
        {
            OperationResult result = new OperationResult(OperationStatus.Failed, 0L, null, null, null);
            if (cancellationToken.IsCancellationRequested)
            {
                return result.SetFailed(OperationStatus.Cancelled, null);
            }
            // This return and the cancellation return above happen before the try, so neither
            // raises the after-change event.
            if (!engine.AutoLock)
            {
                return result.SetFailed(OperationStatus.NotSupported, null);
            }
            try
            {
                try
                {
                    // A filtered item is reported as Filtered, with the filter taken from the
                    // operation context.
                    if (await engine.FilterAsync(SyncDirection.Outgoing, OperationType.Lock, itemPath, itemType, null, operationContext))
                    {
                        return result.SetFiltered(operationContext.Filter);
                    }
                    // The primary slot is held across the lookup, the lock-mode check and the lock
                    // call, and is released when the using block ends.
                    using (QueueSlot lockScope = engine.OperationTracker.AcquirePrimary(cancellationToken))
                    {
                        IFileSystemItem fileItem = await GetItemAsync();
                        if (fileItem == null)
                        {
                            // ValidatePlaceholderAsync treats this NotFound as the signal to stop
                            // before writing.
                            return result.SetFailed(OperationStatus.NotFound, null);
                        }
                        if (!(fileItem is ILock))
                        {
                            return result.SetFailed(OperationStatus.NotSupported, null);
                        }
                        LockMode lockMode = await (fileItem as ILock).GetLockModeAsync(operationContext, cancellationToken);
                        // Any existing lock mode returns Locked, so an existing lock is never
                        // replaced.
                        if (lockMode != LockMode.None)
                        {
                            return result.SetFailed(OperationStatus.Locked, null);
                        }
                        // This check applies only when autoLock is true; ValidatePlaceholderAsync
                        // passes false, so it is skipped there.
                        if (autoLock && !ChangeGuard.HasConflict(itemPath, logger, operationContext))
                        {
                            return result.SetFailed(OperationStatus.InUse, null);
                        }
                        // The before-change event's result replaces result, so a non-success from
                        // any handler cancels the lock and is returned as is.
                        result = await engine.OnItemsChangingAsync(new ItemsChangeBeforeEventArgs(SyncDirection.Outgoing, OperationType.Lock, itemPath, itemType, new IMetadata[0], logger.ComponentName, placeholder?.RemoteStorageItemId, engine, null, operationContext, null, OperationSource.Shell));
                        if (!result.IsSuccess)
                        {
                            return result;
                        }
                        // The lock is taken only after every check and the veto point have passed.
                        // The item is then passed to IncomingPooling.PauseItem and success is reported
                        // with a count of 1.
                        await (fileItem as ILock).LockAsync(LockMode.Auto, operationContext, cancellationToken);
                        engine.SyncService.IncomingPooling.PauseItem(itemPath);
                        return result.SetSucess(1L, null);
                    }
                }
                catch (Exception ex)
                {
                    // An exception from the filter, lookup or lock becomes an exception result,
                    // and the finally event still fires with it.
                    return result.SetException(ex, null);
                }
            }
            finally
            {
                // Reported as a Lock operation, separate from the Update event raised by
                // ValidatePlaceholderAsync.
                await engine.OnItemsChangedAsync(new ItemsChangeAfterEventArgs(result, SyncDirection.Outgoing, OperationType.Lock, itemPath, itemType, new IMetadata[0], logger.ComponentName, placeholder?.RemoteStorageItemId, engine, null, operationContext, null, OperationSource.Shell));
            }
        }
    }
}

/*
 * Runs two client-requested operations on the handler's itemPath: reading its metadata and locking
 * it. Both follow the same order: link the engine's and the caller's cancellation tokens, take the
 * per-path item lock, look up the placeholder, run the engine filter, acquire a primary operation
 * slot, fetch the item, and raise a before-change event that can stop the call. Only then does the
 * real read or lock run. A finally block raises the after-change event on every exit path with the
 * final status. GetMetadataAsync reports its status through the context it is given, while
 * LockAsync returns an OperationResult.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using App.Storage;
using FileSystemCache;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;
using Localization;

namespace App.Sync
{
    internal partial class ClientNotificationHandler : ClientNotificationBase, IClientNotifications
    {
        /// <summary>
        /// Returns the item's metadata, or null when the call is cancelled, the placeholder is
        /// missing, the call is filtered or vetoed, or an exception occurs; in each null case
        /// context.Result holds the reason.
        /// </summary>
        public async Task<IMetadata> GetMetadataAsync(IResultContextBase context, CancellationToken cancellationToken)
        {
            FileSystemItemType? itemType = null;
            WindowsOperationContextBase ctx = null;
            // A null context is replaced so that every early exit can set Result and the
            // after-change event still receives a context.
            context = context ?? new InSyncResultContext();
            // Result starts as Success, and each early exit below overwrites it with its own
            // status.
            context.Result = new OperationResult(OperationStatus.Success);
            IMetadata ret = null;
            try
            {
                try
                {
                    using CancellationTokenSource tokenSource = CancellationTokenSource.CreateLinkedTokenSource(engine.CancellationTokenSource.Token, cancellationToken);
                    CancellationToken linkedToken = tokenSource.Token;
                    // Checked before waiting on the item lock, so a call that is already cancelled
                    // does not block on it.
                    if (linkedToken.IsCancellationRequested)
                    {
                        context.Result.SetFailed(OperationStatus.NtStatusCanceled);
                        return null;
                    }

                    // The lock is a using declaration inside the inner try, so it is released when
                    // that block is left, before the finally block raises the after-change event.
                    using var itemLock = engine.ItemLocks.Lock(itemPath);
                    if (!engine.Placeholders.TryGetItem(itemPath, out var item))
                    {
                        context.Result.SetFailed(OperationStatus.NtStatusFileDeleted);
                        return null;
                    }

                    // itemType is still null if the call exited earlier, and the after-change
                    // event then receives a null type.
                    itemType = item.GetItemType();
                    ctx = new WindowsOperationContextBase(placeholder?.RemoteStorageItemId, item.Properties);
                    // A true result from the filter ends the call with a filtered status; no slot
                    // is acquired and the item is not fetched.
                    if (await engine.FilterAsync(SyncDirection.Incoming,
                                    OperationType.GetMetadata, itemPath, itemType.Value, null, ctx))
                    {
                        context.Result.SetFiltered(ctx.Filter);
                        return null;
                    }

                    using var slot = engine.OperationTracker.AcquirePrimary(linkedToken);
                    IFileSystemItem fileSystemItem = await GetItemAsync();

                    // The metadata array is empty because nothing has been read yet.
                    var filesystemItemChangingResult = await engine.OnItemsChangingAsync(
                        new ItemsChangeBeforeEventArgs(
                            SyncDirection.Outgoing,
                            OperationType.GetMetadata,
                            itemPath,
                            itemType,
                            new IMetadata[0],
                            logger.ComponentName,
                            placeholder?.RemoteStorageItemId,
                            engine,
                            null,
                            ctx,
                            context,
                            OperationSource.Client));

                    // A failed before-change result replaces context.Result as a whole and stops
                    // the read.
                    if (!filesystemItemChangingResult.IsSuccess)
                    {
                        context.Result = filesystemItemChangingResult;
                        return null;
                    }

                    // Set to success again before the read, which receives the same context and so
                    // can record its own status on it.
                    context.Result.SetSucess();
                    ret = await fileSystemItem.GetMetadataAsync(ctx, context, linkedToken);
                    return ret;
                }
                catch (Exception ex)
                {
                    // ret is assigned only after the read completes, so on this path it is still
                    // null.
                    context.Result.SetException(ex);
                    return ret;
                }
            }
            finally
            {
                // On success the after-change event receives the one returned metadata; on any
                // failure it receives an empty array.
                IMetadata[] changedMetadata =
                    ret != null ?
                    new IMetadata[] { ret } :
                    new IMetadata[0];

                // Raised on every exit path, including early returns, so ctx and itemType may be
                // null here.
                await engine.OnItemsChangedAsync(
                    new ItemsChangeAfterEventArgs(
                        context.Result,
                        SyncDirection.Outgoing,
                        OperationType.GetMetadata,
                        itemPath,
                        itemType,
                        changedMetadata,
                        logger.ComponentName,
                        placeholder?.RemoteStorageItemId,
                        engine,
                        null,
                        ctx,
                        context,
                        OperationSource.Client));
            }
        }

        /// <inheritdoc/>
        public async Task<OperationResult> LockAsync(LockMode lockMode, CancellationToken cancellationToken)
        {
            // A single result object is built and changed in place by the Set calls, so the
            // finally block reports whatever status the call ended with.
            OperationResult result = new OperationResult(OperationStatus.Success);
            FileSystemItemType? itemType = null;
            WindowsOperationContextBase ctx = null;
            try
            {
                try
                {
                    // Hydration of itemPath runs before the cancellation check and outside the
                    // item lock, so it happens even for a call that then returns canceled.
                    DirectoryHydrator.EnsureHydrated(itemPath);
                    using CancellationTokenSource tokenSource = CancellationTokenSource.CreateLinkedTokenSource(engine.CancellationTokenSource.Token, cancellationToken);
                    CancellationToken linkedToken = tokenSource.Token;
                    if (linkedToken.IsCancellationRequested)
                    {
                        return result.SetFailed(OperationStatus.NtStatusCanceled);
                    }

                    using var itemLock = engine.ItemLocks.Lock(itemPath);
                    if (!engine.Placeholders.TryGetItem(itemPath, out var item))
                    {
                        return result.SetFailed(OperationStatus.NtStatusFileDeleted);
                    }

                    itemType = item.GetItemType();
                    ctx = new WindowsOperationContextBase(placeholder?.RemoteStorageItemId, item.Properties);
                    if (await engine
                        .FilterAsync(SyncDirection.Incoming, OperationType.Lock, itemPath, itemType.Value, null, ctx))
                    {
                        return result.SetFiltered(ctx.Filter);
                    }

                    using var slot = engine.OperationTracker.AcquirePrimary(linkedToken);
                    IFileSystemItem fileSystemItem = await GetItemAsync();

                    // An item that does not implement ILock throws here, and the catch below turns
                    // that into an exception result.
                    if (!(fileSystemItem is ILock))
                    {
                        throw new NotImplementedException(StringTable.DecodedText534());
                    }

                    // The before-change result replaces result, so a veto is what the caller
                    // receives.
                    result = await engine.OnItemsChangingAsync(
                        new ItemsChangeBeforeEventArgs(
                            SyncDirection.Incoming,
                            OperationType.Lock,
                            itemPath,
                            itemType,
                            new IMetadata[0],
                            logger.ComponentName,
                            placeholder?.RemoteStorageItemId,
                            engine,
                            null,
                            ctx,
                            null,
                            OperationSource.Client));

                    if (!result.IsSuccess)
                    {
                        return result;
                    }

                    await (fileSystemItem as ILock).LockAsync(lockMode, ctx, linkedToken);
                    // Incoming polling is paused for this path only after the lock succeeds; if
                    // LockAsync throws, this step is skipped.
                    engine.SyncService.IncomingPooling.PauseItem(itemPath);

                    return result.SetSucess(1);
                }
                catch (Exception ex)
                {
                    // Every exception, including the NotImplementedException above, is recorded on
                    // result instead of being passed to the caller.
                    return result.SetException(ex);
                }
            }
            finally
            {
                // Unlike the metadata path, the after-change event gets a null result context and
                // always an empty metadata array.
                await engine.OnItemsChangedAsync(
                    new ItemsChangeAfterEventArgs(
                        result,
                        SyncDirection.Incoming,
                        OperationType.Lock,
                        itemPath,
                        itemType,
                        new IMetadata[0],
                        logger.ComponentName,
                        placeholder?.RemoteStorageItemId,
                        engine,
                        null,
                        ctx,
                        null,
                        OperationSource.Client));
            }
        }
    }
}

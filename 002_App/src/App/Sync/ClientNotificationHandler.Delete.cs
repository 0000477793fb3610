/*
 * Deletes a single local item in two phases, for a delete that comes from the shell. DeleteAsync
 * has the item delete itself and checks the confirmation result. CompleteDeleteAsync then has the
 * item finish the delete, requires the in-sync flag and, when the engine's file-system accessor is
 * active, drops the item's stored entry. DeleteWithCompletionAsync chains the phases: it returns
 * the confirmation and goes on to DeleteCompletionAsync only if DeleteAsync succeeded, and
 * DeleteCompletionAsync resolves the item and hands it to the static CompleteDeleteAsync. Each
 * phase checks cancellation, runs the engine's outgoing filter, takes a primary scope from
 * engine.OperationTracker and raises a before-change event that can veto the work. Once a phase
 * enters its try block, its finally block raises the after-change event with whatever result the
 * phase ended with.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using App.Storage;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;
using Localization;

namespace App.Sync
{
    internal partial class ClientNotificationHandler : FileSystemCache.ClientNotificationBase, IClientNotifications
    {
        /// <summary>
        /// Only null arguments throw out of this method. Any exception thrown inside the try block
        /// becomes an exception result through SetException, and the after-change event in the
        /// finally block still fires.
        /// </summary>
        internal async Task<OperationResult> DeleteAsync(IWindowsOperationContext context,
            IConfirmationResultContext resultContext,
            CancellationToken cancellationToken)
        {
            if (context == null)
                throw new ArgumentNullException(StringTable.DecodedText504());
            if (resultContext == null)
                throw new ArgumentNullException(StringTable.DecodedText520());

            // The result starts as SyncDeferredCancel with a count of 0. The finally block reports
            // this value unless a later step changes or reassigns it.
            OperationResult operationResult = new OperationResult(OperationStatus.SyncDeferredCancel, 0);
            // itemType stays null if the method returns on cancellation or because TryGetItemType
            // fails. In that case the after-change event gets a null item type.
            FileSystemItemType? itemType = null;
            try
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return operationResult.SetFailed(OperationStatus.GenericCancel);
                }

                // The filter call below reads itemType.Value, so the method must stop here if no
                // item type can be determined.
                if (!TryGetItemType(out itemType))
                {
                    return operationResult.SetFailed(OperationStatus.Failed, StringTable.DecodedText521());
                }

                // If the outgoing filter returns true, the delete is skipped and reported as
                // filtered with the context's filter. No tracker scope has been taken at this
                // point.
                if (await engine.FilterAsync(SyncDirection.Outgoing, OperationType.Delete, itemPath, itemType.Value, null, context))
                {
                    return operationResult.SetFiltered(context.Filter);
                }

                // Everything from here until the result is returned runs inside the disposable
                // scope taken from engine.OperationTracker with this token.
                using (engine.OperationTracker.AcquirePrimary(cancellationToken))
                {
                    IFileSystemItem fileSystemItem = await GetItemAsync();

                    // Only IFile and IFolder items are handled. Any other item throws
                    // NotImplementedException, which the catch block turns into an exception
                    // result.
                    if (!(fileSystemItem is IFile) && !(fileSystemItem is IFolder))
                    {
                        throw new NotImplementedException(StringTable.DecodedText522() + typeof(IFile).Name +
                                                          StringTable.DecodedText523() + typeof(IFolder).Name);
                    }

                    // This call runs before the before-change event, so it happens even if a
                    // handler then vetoes the delete.
                    await StoreIdentityAsync(context, cancellationToken, StringTable.DecodedText524());

                    // The before-change event's result replaces operationResult. A non-success
                    // result returns here without deleting the item, and that result is what the
                    // after-change event sees.
                    operationResult = await engine.OnItemsChangingAsync(new ItemsChangeBeforeEventArgs(
                        SyncDirection.Outgoing,
                        OperationType.Delete,
                        itemPath,
                        itemType,
                        new IMetadata[0],
                        logger.ComponentName,
                        placeholder?.RemoteStorageItemId,
                        engine,
                        null,
                        context,
                        resultContext,
                        OperationSource.Shell));

                    if (!operationResult.IsSuccess)
                    {
                        return operationResult;
                    }

                    // The item reports the outcome of its delete through resultContext, not
                    // through a return value, so the checks below read that context.
                    await fileSystemItem.DeleteAsync(context, resultContext, cancellationToken);

                    // The native ConfirmationState's own success flag is checked only when
                    // resultContext is that type. Its error is wrapped in a FailedOperationResult
                    // with a count of 0.
                    Native.ConfirmationState confirmation = resultContext as Native.ConfirmationState;
                    if (confirmation != null && !confirmation.HasSucceeded())
                    {
                        return operationResult = FailedOperationResult.Create(confirmation.GetError(), 0, null, OperationStatus.Failed);
                    }

                    // For every other kind of context, the context's Result decides the outcome,
                    // and a failed Result is returned unchanged.
                    if (!resultContext.Result.IsSuccess)
                    {
                        return operationResult = resultContext.Result;
                    }

                    // SetSucess(1) records that one item was processed.
                    return operationResult.SetSucess(1);
                }
            }
            catch (Exception ex)
            {
                return operationResult.SetException(ex);
            }
            finally
            {
                await engine.OnItemsChangedAsync(new ItemsChangeAfterEventArgs(
                    operationResult,
                    SyncDirection.Outgoing,
                    OperationType.Delete,
                    itemPath,
                    itemType,
                    new IMetadata[0],
                    logger.ComponentName,
                    placeholder?.RemoteStorageItemId,
                    engine,
                    null,
                    context,
                    resultContext,
                    OperationSource.Shell));
            }
        }

        /// <summary>
        /// Confirms first and only marks the item in sync if confirmation succeeded. If
        /// resultContext does not implement IConfirmationResultContext, DeleteAsync receives null
        /// and throws ArgumentNullException.
        /// </summary>
        internal async Task<OperationResult> DeleteWithCompletionAsync(
            ulong? fileId,
            ulong? parentId,
            string name,
            IWindowsOperationContext context,
            IInSyncResultContext resultContext,
            CancellationToken cancellationToken)
        {
            if (context == null)
                throw new ArgumentNullException(StringTable.DecodedText504());
            if (resultContext == null)
                throw new ArgumentNullException(StringTable.DecodedText520());

            OperationResult operationResult = new OperationResult(OperationStatus.SyncDeferredCancel, 0);
            if (cancellationToken.IsCancellationRequested)
            {
                return operationResult.SetFailed(OperationStatus.GenericCancel);
            }

            IConfirmationResultContext confirmationContext = resultContext as IConfirmationResultContext;
            operationResult = await DeleteAsync(context, confirmationContext, cancellationToken);
            if (!operationResult.IsSuccess)
            {
                return operationResult;
            }

            // The confirmation is returned only after DeleteAsync succeeded. A failed delete
            // returns early above, so no confirmation is sent for it.
            if (confirmationContext != null)
            {
                confirmationContext.ReturnConfirmationResult();
            }

            // The completion step runs only after a successful, confirmed delete, and its result
            // becomes the result of the whole operation.
            return operationResult = await DeleteCompletionAsync(fileId, parentId, name, context, resultContext, cancellationToken);
        }

        /// <summary>
        /// Resolves the item and passes it to CompleteDeleteAsync along with this handler's engine,
        /// itemPath, placeholder and logger. This method has no try block, so an exception from
        /// GetItemAsync reaches the caller directly.
        /// </summary>
        internal async Task<OperationResult> DeleteCompletionAsync(
            ulong? fileId,
            ulong? parentId,
            string name,
            IOperationContext context,
            IInSyncResultContext resultContext,
            CancellationToken cancellationToken)
        {
            if (context == null)
                throw new ArgumentNullException(StringTable.DecodedText504());
            if (resultContext == null)
                throw new ArgumentNullException(StringTable.DecodedText520());

            OperationResult operationResult = new OperationResult(OperationStatus.SyncDeferredCancel, 0);
            if (cancellationToken.IsCancellationRequested)
            {
                return operationResult.SetFailed(OperationStatus.GenericCancel);
            }

            IFileSystemItemWindows item = await GetItemAsync();

            return operationResult = await CompleteDeleteAsync(
                engine,
                itemPath,
                item,
                fileId,
                parentId,
                name,
                context,
                resultContext,
                cancellationToken,
                placeholder,
                logger);
        }

        /// <summary>
        /// The method is static, so everything a handler instance would supply arrives as
        /// parameters. options supplies the remote storage id that is passed to both change events.
        /// </summary>
        internal static async Task<OperationResult> CompleteDeleteAsync(
            EngineWindows engine,
            string path,
            IFileSystemItemWindows item,
            ulong? fileId,
            ulong? parentId,
            string name,
            IOperationContext context,
            IInSyncResultContext resultContext,
            CancellationToken cancellationToken,
            RemoteItemInfo options,
            ILogger logger)
        {
            if (context == null)
                throw new ArgumentNullException(StringTable.DecodedText504());
            if (resultContext == null)
                throw new ArgumentNullException(StringTable.DecodedText520());
            if (engine == null)
                throw new ArgumentNullException(StringTable.DecodedText68());
            if (item == null)
                throw new ArgumentNullException(StringTable.DecodedText525());

            OperationResult operationResult = new OperationResult(OperationStatus.SyncDeferredCancel, 0);
            // Any item that is not an IFile is classed as a folder here. The type check further
            // down still rejects items that are neither an IFile nor an IFolder.
            FileSystemItemType itemType = item is IFile ? FileSystemItemType.File : FileSystemItemType.Folder;
            try
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return operationResult.SetFailed(OperationStatus.GenericCancel);
                }

                // This phase is filtered and reported with OperationType.MoveTo rather than
                // Delete, so filter rules and event handlers see it under that type.
                if (await engine.FilterAsync(SyncDirection.Outgoing, OperationType.MoveTo, path, itemType, null, context))
                {
                    return operationResult.SetFiltered(context.Filter);
                }

                using (engine.OperationTracker.AcquirePrimary(cancellationToken))
                {
                    // The extra arguments are only required when engine.FileSystemAccessor.IsActive is true: files
                    // need parentId and a non-blank name, folders need fileId. They are used by the
                    // calls at the end.
                    if (engine.FileSystemAccessor.IsActive)
                    {
                        if (itemType == FileSystemItemType.File)
                        {
                            if (!parentId.HasValue)
                                throw new ArgumentNullException(StringTable.DecodedText526());
                            if (string.IsNullOrWhiteSpace(name))
                                throw new ArgumentNullException(StringTable.DecodedText527());
                        }
                        else
                        {
                            if (!fileId.HasValue)
                                throw new ArgumentNullException(StringTable.DecodedText528());
                        }
                    }

                    if (!(item is IFile) && !(item is IFolder))
                    {
                        throw new NotImplementedException(StringTable.DecodedText522() + typeof(IFile).Name +
                                                          StringTable.DecodedText523() + typeof(IFolder).Name);
                    }

                    // A non-success result from the before-change event returns before the item is
                    // touched or incoming pooling is paused.
                    operationResult = await engine.OnItemsChangingAsync(new ItemsChangeBeforeEventArgs(
                        SyncDirection.Outgoing,
                        OperationType.MoveTo,
                        path,
                        itemType,
                        new IMetadata[0],
                        logger.ComponentName,
                        options?.RemoteStorageItemId,
                        engine,
                        null,
                        context,
                        resultContext,
                        OperationSource.Shell));

                    if (!operationResult.IsSuccess)
                    {
                        return operationResult;
                    }

                    // The item reports the outcome of the completion through resultContext, which
                    // the checks below then read.
                    await item.DeleteCompletionAsync(context, resultContext, cancellationToken);

                    // Incoming pooling is paused for this path right after the completion call,
                    // before any of the result checks below.
                    engine.SyncService.IncomingPooling.PauseItem(path);

                    // The count is set to 1 before the result checks, while the status is still
                    // the one returned by the before-change event.
                    operationResult.Count = 1;

                    if (!resultContext.Result.IsSuccess)
                    {
                        return operationResult = resultContext.Result;
                    }

                    // If SetInSync is false, the result is ClientCommunicationError and the
                    // accessor's stored entry is left in place.
                    if (!resultContext.SetInSync)
                    {
                        return operationResult.SetFailed(OperationStatus.ClientCommunicationError);
                    }

                    // Files are removed by parentId and name, and folders by fileId. The .Value
                    // calls depend on the argument checks made earlier under the same IsActive
                    // condition.
                    if (engine.FileSystemAccessor.IsActive)
                    {
                        if (itemType == FileSystemItemType.File)
                        {
                            await engine.FileSystemAccessor.DeleteEntryDataAsync(parentId.Value, name, cancellationToken);
                        }
                        else
                        {
                            await engine.FileSystemAccessor.RemoveEntryAsync(fileId.Value, cancellationToken);
                        }
                    }

                    // The success result is returned only when the completion succeeded, the
                    // in-sync flag was set and any accessor cleanup finished without throwing.
                    return operationResult.SetSucess(1);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from this block, including the NullReferenceException-free
                // ArgumentNullException checks on parentId, name and fileId, become an exception
                // result rather than escaping.
                return operationResult.SetException(ex);
            }
            finally
            {
                // The after-change event reports the path and the remote id from options with the
                // final result. It fires on every return from the try block as well as after a
                // caught exception.
                await engine.OnItemsChangedAsync(new ItemsChangeAfterEventArgs(
                    operationResult,
                    SyncDirection.Outgoing,
                    OperationType.MoveTo,
                    path,
                    itemType,
                    new IMetadata[0],
                    logger.ComponentName,
                    options?.RemoteStorageItemId,
                    engine,
                    null,
                    context,
                    resultContext,
                    OperationSource.Shell));
            }
        }
    }
}

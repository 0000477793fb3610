/*
 * Applies remote storage change notifications to local placeholders: it creates children in a
 * folder, updates one item's metadata or content, deletes an item, or moves it. A batch pass also
 * pulls the changes since the stored sync token and routes each one to a new handler. Each handler
 * is bound to one item, given either by local path or by remote id, and ResolveLocalPathAsync
 * turns that into a path and caches it on the instance. The single-item operations check
 * cancellation, take per-path item locks from the engine, consult the engine's filters, and raise
 * a before-event that can veto the change before applying it. Most then raise an after-event from
 * a finally block, so subscribers also hear about failures. Outcomes travel as OperationResult
 * values; only argument checks made before the try blocks throw to the caller.
 */
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Synchronization;
using GalsaZa.FileSystem.Windows;
using Localization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace App.Storage
{
    /// <summary>
    /// Applies remote storage changes to the user file system items.
    /// </summary>
    internal class ServerNotificationHandler : IServerCollectionNotifications, IServerNotifications
    {
        /// <summary>
        /// Windows pinned attribute bit. It is cast because the FileAttributes enum has no named
        /// member for it; CreateAsync tests it on the parent folder.
        /// </summary>
        private const FileAttributes FileAttributePinned = (FileAttributes)0x80000;

        /// <summary>
        /// Supplies the placeholders, item locks, filters, events and cancellation token that every
        /// operation here goes through.
        /// </summary>
        readonly EngineWindows engine;
        readonly ILogger logger;

        /// <summary>
        /// Not readonly: a handler built from a remote id starts with null here, and
        /// ResolveLocalPathAsync stores the resolved path so later calls on the same instance skip
        /// the lookup.
        /// </summary>
        string physicalPath = null;
        /// <summary>
        /// Null when the handler was built from a path, yet it is still passed into contexts and
        /// event arguments as the item's id.
        /// </summary>
        readonly byte[] remoteStorageItemId = null;

        /// <summary>
        /// Read only by ProcessChangesAsync, which refuses to run unless the handler was created
        /// for a folder.
        /// </summary>
        readonly bool isFolder = false;

        /// <summary>
        /// Set only by the path constructor. Handlers made from a remote id keep the enum's default
        /// and pass that to every event they raise.
        /// </summary>
        OperationSource operationSource;

        /// <summary>
        /// Binds the handler to a local path. A null or empty path throws at once, so
        /// ResolveLocalPathAsync never has to look this item up by id.
        /// </summary>
        internal ServerNotificationHandler(OperationSource operationSource, string physicalPath, EngineWindows engine, bool isFolder, ILogger logger)
        {
            this.operationSource = operationSource;
            this.physicalPath = string.IsNullOrEmpty(physicalPath) ? throw new ArgumentNullException(StringTable.DecodedText41()) : physicalPath;
            this.engine = engine;
            this.isFolder = isFolder;
            this.logger = logger;
        }
        /// <summary>
        /// Binds the handler to a remote id and leaves the path unresolved. A null id is accepted
        /// here and is only reported, as an Exception result, when an operation tries to resolve
        /// the path.
        /// </summary>
        internal ServerNotificationHandler(byte[] remoteStorageItemId, EngineWindows engine, bool isFolder, ILogger logger)
        {
            this.remoteStorageItemId = remoteStorageItemId;
            this.engine = engine;
            this.isFolder = isFolder;
            this.logger = logger;
        }

        /// <inheritdoc />
        public async Task<OperationResult> CreateAsync(IMetadata[] newItemsInfo)
        {
            // Starts as Failed, and like the locals below it sits outside the try blocks because
            // the outer finally reports it. If path resolution fails, the path stays null and the
            // items array stays empty.
            OperationResult result = new OperationResult(OperationStatus.Failed);
            string physicalPath = null;
            IMetadata[] createdItems = new IMetadata[0];
            WindowsOperationContextBase context = null;

            try
            {
                try
                {
                    (string path, OperationResult error) = await ResolveLocalPathAsync();
                    if (!error.IsSuccess)
                        return result = error;
                    physicalPath = path;

                    // The handler's own item is treated as the parent folder, and new children are
                    // created directly under this path.
                    PlaceholderFolder folder = engine.Placeholders.GetFolder(physicalPath);
                    context = new WindowsOperationContextBase(this.remoteStorageItemId, folder.Properties);

                    CancellationToken cancellationToken = engine.CancellationTokenSource.Token;
                    if (cancellationToken.IsCancellationRequested)
                        return result.SetFailed(OperationStatus.Cancelled);

                    // Children are created only in an existing folder that is populated or pinned.
                    // A folder accepts new children only if it is on disk and either populated
                    // (not Offline) or carries the pinned bit. An offline, unpinned folder has not
                    // been listed yet, so its children would be added when it is populated. The
                    // attributes are read through the engine's file API, which reports both bits.
                    bool exists =
                        WindowsFileSystemItem.TryGetAttributes(physicalPath, out FileAttributes? folderAttributes) && (folderAttributes & FileAttributes.Directory) != 0 &&
                        ((folderAttributes & FileAttributes.Offline) == 0 || ((folderAttributes & FileAttributePinned) != 0));

                    if (!exists)
                    {
                        return result.SetFailed(OperationStatus.NotPopulated);
                    }

                    // A lock is collected for each accepted child path and released only in the
                    // inner finally. This keeps other operations off those paths while filtering,
                    // the before-event and placeholder creation run.
                    List<ItemAccessLock> pendingLocks = new List<ItemAccessLock>();
                    try
                    {
                        List<IMetadata> files = new List<IMetadata>();

                        // A null newItemsInfo array throws here and ends in the catch below as an
                        // Exception result.
                        foreach (IMetadata metadata in newItemsInfo)
                        {
                            if (metadata == null)
                            {
                                // A null entry is logged with the folder path and skipped, and the
                                // rest of the batch still proceeds.
                                logger.LogError(StringTable.DecodedText399(), physicalPath, null, null, null, null);
                                continue;
                            }

                            // Names that are empty, dot entries or contain a separator are dropped
                            // without a log, so Path.Combine below always yields a direct child of
                            // the folder.
                            if (!IsPlainName(metadata.Name))
                                continue;

                            string newPath = Path.Combine(physicalPath, metadata.Name);

                            // A child path already locked elsewhere is only logged at debug level
                            // and left out, so that item is not created in this call.
                            ItemAccessLock itemLock = engine.ItemLocks.TryLock(newPath);

                            if (itemLock.IsAcquired)
                            {
                                pendingLocks.Add(itemLock);
                                files.Add(metadata);
                            }
                            else
                            {
                                logger.LogDebug(StringTable.DecodedText402(), newPath, null, null, null);
                            }
                            newPath = null;
                            itemLock = null;
                        }

                        IMetadata[] creatingItems = files.ToArray();
                        OperationType opType = OperationType.Create;

                        // The engine's metadata filter may remove more entries. Only what it
                        // returns goes to the before-event, is created, and is reported in the
                        // after-event.
                        createdItems = await PlaceholderItem.FilterMetadataAsync(engine, physicalPath, creatingItems, opType, default);

                        ItemsChangeBeforeEventArgs args = new ItemsChangeBeforeEventArgs(SyncDirection.Incoming, OperationType.Create, physicalPath, FileSystemItemType.Folder,
                            createdItems, logger.ComponentName, remoteStorageItemId, engine, null, context, null, operationSource);
                        // The parent entry carries the folder's own id, path and properties so
                        // subscribers can tell where the children are placed.
                        args.Parent = new ChangeEventItem(remoteStorageItemId, physicalPath, FileSystemItemType.Folder, null, null, context?.Properties);
                        // A subscriber can veto the whole batch here. Its non-success result is
                        // returned and nothing is created.
                        result = await engine.OnItemsChangingAsync(args);
                        if (!result.IsSuccess)
                            return result;

                        // Placeholders are created while the child locks are still held.
                        result = await folder.CreatePlaceholdersAsync(createdItems, remoteStorageItemId);
                        return result;
                    }
                    finally
                    {
                        // The locks are released on every exit from the block, including the veto
                        // return and exceptions.
                        foreach (ItemAccessLock itemLock in pendingLocks)
                            itemLock?.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including one from a null array or from the engine, becomes
                    // an Exception result instead of propagating.
                    return result.SetException(ex);
                }
            }
            finally
            {
                // Notify subscribers about this change.
                ItemsChangeAfterEventArgs afterArgs = new ItemsChangeAfterEventArgs(result, SyncDirection.Incoming, OperationType.Create, physicalPath, FileSystemItemType.Folder,
                    createdItems, logger.ComponentName, remoteStorageItemId, engine, null, context, null, operationSource);
                // Runs even when the path never resolved, in which case the path, items and
                // context in the arguments are null or empty.
                afterArgs.Parent = new ChangeEventItem(remoteStorageItemId, physicalPath, FileSystemItemType.Folder, null, null, context?.Properties);
                await engine.OnItemsChangedAsync(afterArgs);
            }
        }

        /// <inheritdoc />
        public async Task<OperationResult> UpdateAsync(IMetadata metadata)
        {
            // Declared outside the try blocks so the finally can report them.
            OperationResult result = new OperationResult(OperationStatus.Failed);
            string physicalPath = null;

            // These checks run before the try, so bad metadata throws to the caller and no
            // after-event is raised.
            PlaceholderItem.ValidateMetadata(metadata);
            _ = (metadata ?? throw new ArgumentNullException(StringTable.DecodedText44()));
            if (!(metadata is IFileMetadata) && !(metadata is IFolderMetadata))
                throw new ArgumentException(string.Format(StringTable.DecodedText420(), typeof(IFileMetadata), typeof(IFolderMetadata)), StringTable.DecodedText44());

            // File metadata selects a file placeholder, and any other accepted metadata selects a
            // folder.
            FileSystemItemType itemType = metadata is IFileMetadata ? FileSystemItemType.File : FileSystemItemType.Folder;
            WindowsOperationContextBase context = null;
            bool contentChanged = false;
            bool metadataChanged = false;

            try
            {
                try
                {
                    if (engine.CancellationTokenSource.Token.IsCancellationRequested)
                        return result.SetFailed(OperationStatus.Cancelled);

                    (string path, OperationResult error) = await ResolveLocalPathAsync();
                    if (!error.IsSuccess)
                        return result = error;
                    physicalPath = path;

                    // The placeholder's properties become the context passed to filters and
                    // events.
                    PlaceholderItem placeholder = engine.Placeholders.GetItemOfType(physicalPath, itemType);
                    context = new WindowsOperationContextBase(remoteStorageItemId, placeholder.Properties);

                    // Unlike CreateAsync, a busy path ends the operation with Locked instead of
                    // skipping the item.
                    using (ItemAccessLock itemLock = engine.ItemLocks.TryLock(physicalPath))
                    {
                        if (!itemLock.IsAcquired)
                            return result.SetFailed(OperationStatus.Locked);

                        // Metadata and content are judged separately. A filter that rejects one
                        // kind of change clears only that flag, so the other can still be applied.
                        metadataChanged = placeholder.IsMetadataChanged(metadata);
                        if (metadataChanged)
                        {
                            bool filtered = await engine.FilterAsync(SyncDirection.Incoming, OperationType.UpdateMetadata, physicalPath, itemType, null, context);
                            if (filtered)
                                metadataChanged = false;
                        }

                        // Only a file can change content: its stored ETag is compared with the one
                        // in the metadata. For a folder this stays false.
                        contentChanged = placeholder is PlaceholderFile placeholderFile ? placeholderFile.IsContentChanged((metadata as IFileMetadata).ContentETag) : false;
                        if (contentChanged)
                        {
                            bool filtered = await engine.FilterAsync(SyncDirection.Incoming, OperationType.Update, physicalPath, itemType, null, context);
                            if (filtered)
                                contentChanged = false;
                        }

                        // For example, a folder whose metadata matches, or whose metadata change
                        // was filtered, returns NotChanged here without touching the placeholder.
                        if (!contentChanged && !metadataChanged)
                            return result.SetFailed(OperationStatus.NotChanged);

                        // The before-event fires only for metadata changes, so a content-only
                        // update goes straight to the placeholder.
                        if (metadataChanged)
                        {
                            result = await engine.OnItemsChangingAsync(new ItemsChangeBeforeEventArgs(SyncDirection.Incoming, OperationType.UpdateMetadata,
                                physicalPath, itemType, new IMetadata[] { metadata }, logger.ComponentName, remoteStorageItemId, engine, null, context, null, operationSource));
                            if (!result.IsSuccess)
                                return result;
                        }

                        // Both flags are passed so the placeholder applies only the kinds of
                        // change that survived filtering.
                        result = await placeholder.TrySetMetadataAsync(operationSource, metadata, contentChanged, metadataChanged, logger, engine.CancellationTokenSource.Token);
                        // On Conflict the item is flagged with an error status. A failure to set
                        // that flag is only logged, and the Conflict result is still returned.
                        if (result.Status == OperationStatus.Conflict)
                        {
                            if (!PlaceholderItem.SetErrorStatusByPath(physicalPath, true, out WindowsApi.ErrorInfo _))
                                logger.LogError(StringTable.DecodedText404(), physicalPath, null, null, null, null);
                        }

                        return result;
                    }
                }
                catch (Exception ex)
                {
                    return result.SetException(ex);
                }
            }
            finally
            {
                // Only metadata updates are announced. Content-only updates and exits before the
                // metadata check raise no after-event.
                if (metadataChanged)
                {
                    // Notify subscribers about this change.
                    await engine.OnItemsChangedAsync(new ItemsChangeAfterEventArgs(result, SyncDirection.Incoming, OperationType.UpdateMetadata, physicalPath, itemType,
                        new IMetadata[] { metadata }, logger.ComponentName, remoteStorageItemId, engine, null, context, null, operationSource));
                }
            }
        }

        /// <inheritdoc />
        public async Task<OperationResult> DeleteAsync()
        {
            OperationResult result = new OperationResult(OperationStatus.Failed);
            string physicalPath = null;
            FileSystemItemType? itemType = null;
            WindowsOperationContextBase context = null;
            // The same operation type is used for the filter, the before-event and the
            // after-event.
            const OperationType opType = OperationType.DeleteCompletion;

            try
            {
                try
                {
                    if (engine.CancellationTokenSource.Token.IsCancellationRequested)
                        return result.SetFailed(OperationStatus.Cancelled);

                    (string path, OperationResult error) = await ResolveLocalPathAsync();
                    if (!error.IsSuccess)
                        return result = error;
                    physicalPath = path;

                    // The root of the synchronized folder is never deleted from a notification;
                    // RootItem is returned instead.
                    if (engine.IsRootPath(physicalPath))
                        return result.SetFailed(OperationStatus.RootItem);

                    using (ItemAccessLock itemLock = engine.ItemLocks.TryLock(physicalPath))
                    {
                        if (!itemLock.IsAcquired)
                            return result.SetFailed(OperationStatus.Locked);

                        // If the item is already gone locally, NotFound is returned and the
                        // after-event carries a null item type.
                        if (!WindowsFileSystemItem.TryGetAttributes(physicalPath, out FileAttributes? attributes))
                            return result.SetFailed(OperationStatus.NotFound);

                        // The Directory bit decides whether a file or folder placeholder is used
                        // for the rest of the deletion.
                        itemType = (attributes & FileAttributes.Directory) == 0 ? FileSystemItemType.File : FileSystemItemType.Folder;

                        PlaceholderItem placeholder = engine.Placeholders.GetItemOfType(physicalPath, itemType.Value);
                        context = new WindowsOperationContextBase(remoteStorageItemId, placeholder.Properties);

                        bool filtered = await engine.FilterAsync(SyncDirection.Incoming, opType, physicalPath, itemType.Value, null, context);
                        // A filter match returns the filter's own reason from the context and
                        // leaves the item in place.
                        if (filtered)
                            return result.SetFiltered(context.Filter);

                        PlaceholderItem item = engine.Placeholders.GetItemOfType(physicalPath, itemType.Value);
                        // If the sync state cannot be read, the Windows error becomes an Exception
                        // result and nothing is deleted.
                        if (!item.TryGetInSyncWithError(out bool? inSync, out WindowsApi.ErrorInfo inSyncError))
                        {
                            return result = FailedOperationResult.Create(inSyncError, 0, StringTable.DecodedText403(), OperationStatus.Exception);
                        }

                        if (!inSync.Value)
                        {
                            // Local changes are not synchronized yet, the item is not deleted.
                            if (!PlaceholderItem.SetErrorStatusByPath(physicalPath, true, out WindowsApi.ErrorInfo statusError))
                            {
                                return result = FailedOperationResult.Create(statusError, 0, StringTable.DecodedText404(), OperationStatus.Exception);
                            }
                            // The error flag stays on the item, and the Conflict result tells the
                            // caller that the remote delete was not applied.
                            return result.SetFailed(OperationStatus.Conflict);
                        }

                        // Subscribers can veto the deletion. An empty metadata array is passed
                        // because a delete carries no new metadata.
                        result = await engine.OnItemsChangingAsync(new ItemsChangeBeforeEventArgs(SyncDirection.Incoming, opType, physicalPath, itemType, new IMetadata[0],
                            logger.ComponentName, remoteStorageItemId, engine, null, context, null, operationSource));
                        if (!result.IsSuccess)
                            return result;

                        try
                        {
                            // A throw from the local delete is recorded on result here, so the
                            // Conflict check and return below still run.
                            result = await item.DeleteLocalAsync(engine.CancellationTokenSource.Token);
                        }
                        catch (Exception ex)
                        {
                            result.SetException(ex);
                        }

                        // A Conflict from the local delete gets the same error flag as an
                        // out-of-sync item. A failure to set it is logged at debug level only.
                        if (result.Status == OperationStatus.Conflict)
                        {
                            if (!PlaceholderItem.SetErrorStatusByPath(physicalPath, true, out WindowsApi.ErrorInfo _))
                                logger.LogDebug(StringTable.DecodedText404(), physicalPath, null, context, null);
                        }

                        return result;
                    }
                }
                catch (Exception ex)
                {
                    return result.SetException(ex);
                }
            }
            finally
            {
                // Notify subscribers about this change.
                await engine.OnItemsChangedAsync(new ItemsChangeAfterEventArgs(result, SyncDirection.Incoming, opType, physicalPath, itemType,
                    new IMetadata[0], logger.ComponentName, remoteStorageItemId, engine, null, context, null, operationSource));
            }
        }

        /// <inheritdoc />
        public async Task<OperationResult> MoveToAsync(byte[] targetParentRemoteStorageId, string targetFileName, IMetadata metadata)
        {
            // An empty name throws before any work. A name that fails IsPlainName instead returns
            // the initial Failed result, with no events raised.
            if (string.IsNullOrEmpty(targetFileName))
                throw new ArgumentNullException(StringTable.DecodedText406());
            OperationResult result = new OperationResult(OperationStatus.Failed);
            if (!IsPlainName(targetFileName))
                return result;

            (string targetParentPath, OperationResult error) = await ResolvePathByIdAsync(engine, targetParentRemoteStorageId);
            // If no local placeholder carries the target parent's id, the item cannot be placed
            // there, so it is deleted locally instead.
            if (error.Status == OperationStatus.NotFound)
                return await DeleteAsync();
            if (!error.IsSuccess)
                return error;
            // For example, parent "C:\Drive\Docs" and name "a.txt" give "C:\Drive\Docs\a.txt",
            // which is the full new path passed on below.
            string physicalPath = Path.Combine(targetParentPath, targetFileName);

            result = await this.MoveToAsync(physicalPath, metadata);
            return result;
        }

        /// <inheritdoc />
        public async Task<OperationResult> MoveToAsync(string userFileSystemNewPath, IMetadata metadata)
        {
            if (string.IsNullOrEmpty(userFileSystemNewPath))
                throw new ArgumentNullException(StringTable.DecodedText407());

            // The plain move runs first. Only two statuses are handled further, and any other
            // result is returned unchanged.
            OperationResult result = await MoveToAsync(userFileSystemNewPath);
            switch (result.Status)
            {
                case OperationStatus.NotFound:
                    // For example, a move to "C:\Drive\Docs\Sub\" with a missing source trims to
                    // "C:\Drive\Docs\Sub", so the item is created through a handler for
                    // "C:\Drive\Docs".
                    if (metadata != null)
                    {
                        // Created in the target folder: this handler's own path is the missing source.
                        result = await engine.ServerNotifications(Path.GetDirectoryName(userFileSystemNewPath.TrimEnd(Path.DirectorySeparatorChar)), logger).CreateAsync(new IMetadata[] { metadata });
                    }
                    else
                    {
                        // Without metadata nothing can be created, so the failure is reported as a
                        // Create after-event against the new path, with a string-table message.
                        result = result.SetFailed(OperationStatus.Failed, StringTable.DecodedText408());
                        await engine.OnItemsChangedAsync(new ItemsChangeAfterEventArgs(result, SyncDirection.Incoming, OperationType.Create, userFileSystemNewPath, null,
                            new IMetadata[0], logger.ComponentName, remoteStorageItemId, engine, null, null, null, operationSource));
                    }
                    break;
                // TargetNotPopulated means the target parent is missing, not a directory, or
                // offline, so the local source item is deleted instead of moved.
                case OperationStatus.TargetNotPopulated:
                    result = await DeleteAsync();
                    break;
            }
            return result;
        }

        /// <inheritdoc />
        public async Task<OperationResult> MoveToAsync(string userFileSystemNewPath)
        {
            if (string.IsNullOrEmpty(userFileSystemNewPath))
                throw new ArgumentNullException(StringTable.DecodedText407());

            OperationResult result = new OperationResult(OperationStatus.Failed);
            string sourcePath = null;
            // Trailing separators are stripped from both paths so GetDirectoryName and the root
            // checks see the item itself. "C:\Drive\Docs\" becomes "C:\Drive\Docs", whose parent
            // is "C:\Drive".
            string targetPath = userFileSystemNewPath.TrimEnd(Path.DirectorySeparatorChar);
            FileSystemItemType? itemType = null;

            try
            {
                try
                {
                    if (engine.CancellationTokenSource.Token.IsCancellationRequested)
                        return result.SetFailed(OperationStatus.Cancelled);

                    (string path, OperationResult error) = await ResolveLocalPathAsync();
                    if (!error.IsSuccess)
                        return result = error;
                    sourcePath = path.TrimEnd(Path.DirectorySeparatorChar);

                    // Neither the synchronized root itself nor a target equal to it can take part
                    // in a move.
                    if (engine.IsRootPath(sourcePath) || engine.IsRootPath(targetPath))
                        return result.SetFailed(OperationStatus.RootItem);

                    // Both ends stay locked for the whole move. If either is held elsewhere, the
                    // move ends as Locked with no retry.
                    using (ItemAccessLock sourceLock = engine.ItemLocks.TryLock(sourcePath))
                    using (ItemAccessLock targetLock = engine.ItemLocks.TryLock(targetPath))
                    {
                        if (!sourceLock.IsAcquired || !targetLock.IsAcquired)
                            return result.SetFailed(OperationStatus.Locked);

                        // A missing source returns NotFound, which the metadata overload turns
                        // into a create at the target.
                        if (!WindowsFileSystemItem.TryGetAttributes(sourcePath, out FileAttributes? attributes))
                            return result.SetFailed(OperationStatus.NotFound);

                        itemType = (attributes & FileAttributes.Directory) == 0 ? FileSystemItemType.File : FileSystemItemType.Folder;

                        // An item moved out of the synchronized folder is deleted.
                        string targetParentPath = Path.GetDirectoryName(targetPath);
                        if (!engine.IsThisDrivePath(targetParentPath))
                        {
                            // DeleteAsync takes the source lock itself, and the lock is not re-entrant.
                            sourceLock.Dispose();
                            // The delete raises its own DeleteCompletion events; the Move
                            // after-event in the finally below is still raised with this result.
                            return result = await DeleteAsync();
                        }

                        // Unlike CreateAsync, a pinned but offline parent does not count here: the
                        // target parent must be an online directory.
                        bool targetParentExists = WindowsFileSystemItem.TryGetAttributes(targetParentPath, out FileAttributes? targetParentAttributes)
                            && (targetParentAttributes & FileAttributes.Directory) != 0 && (targetParentAttributes & FileAttributes.Offline) == 0;
                        if (!targetParentExists)
                            return result.SetFailed(OperationStatus.TargetNotPopulated);

                        PlaceholderItem sourceItem = engine.Placeholders.GetItemOfType(sourcePath, itemType.Value);
                        WindowsOperationContextBase filterContext = new WindowsOperationContextBase(remoteStorageItemId, sourceItem.Properties);
                        // The filter sees both the source and target paths. A match returns the
                        // filter's reason and leaves the item where it is.
                        bool filtered = await engine.FilterAsync(SyncDirection.Incoming, OperationType.Move, sourcePath, itemType.Value, targetPath, filterContext);
                        if (filtered)
                            return result.SetFiltered(filterContext.Filter);

                        // The old parent id and name are captured before the move because
                        // RenameEntryAsync below needs the entry as it was.
                        ulong? oldParentId = null;
                        string oldName = null;

                        if (engine.CancellationTokenSource.Token.IsCancellationRequested)
                            return result.SetFailed(OperationStatus.Cancelled);

                        // The remote item info stored on the source placeholder is read first.
                        if (PlaceholderItem.TryGetRemoteItemInfo(sourcePath, engine.FileSystemAccessor.IsActive, out RemoteItemInfo remoteItemInfo, out WindowsApi.ErrorInfo _))
                        {
                            oldParentId = remoteItemInfo.ParentId;
                            oldName = remoteItemInfo.Name;
                        }

                        // When the accessor is active and the placeholder had no info, the
                        // accessor's stored identity for the path is parsed instead. If that is
                        // not found either, remoteItemInfo stays null and the bookkeeping after
                        // the move is skipped.
                        if (engine.FileSystemAccessor.IsActive && remoteItemInfo == null)
                        {
                            (bool found, WindowsApi.ErrorInfo readError, byte[] remoteIdBytes) = await PlaceholderItem.GetFileIdentityAsync(sourcePath, engine.FileSystemAccessor, engine.CancellationTokenSource.Token);
                            if (found)
                            {
                                remoteItemInfo = RemoteItemInfo.ParseRemoteItemInfo(remoteIdBytes, engine.FileSystemAccessor.IsActive);
                                oldParentId = remoteItemInfo?.ParentId;
                                oldName = remoteItemInfo?.Name;
                            }
                        }

                        PlaceholderItem item = engine.Placeholders.GetItemOfType(sourcePath, itemType.Value);
                        WindowsOperationContextBase context = new WindowsOperationContextBase(remoteStorageItemId, item.Properties);
                        // Subscribers receive both the source and target paths and can veto the
                        // move.
                        result = await engine.OnItemsChangingAsync(new ItemsChangeBeforeEventArgs(SyncDirection.Incoming, OperationType.Move, sourcePath, itemType,
                            new IMetadata[0], logger.ComponentName, remoteStorageItemId, engine, targetPath, context, null, operationSource));
                        if (!result.IsSuccess)
                            return result;

                        try
                        {
                            // Directory.Move also moves a single file, so this one call serves
                            // both item types.
                            Directory.Move(sourcePath, targetPath);
                        }
                        catch (IOException)
                        {
                            // An IOException, such as one from an item already at the target,
                            // flags the source with an error status and returns Conflict. Other
                            // exceptions reach the outer catch.
                            if (!PlaceholderItem.SetErrorStatusByPath(sourcePath, true, out WindowsApi.ErrorInfo _))
                                logger.LogError(StringTable.DecodedText404(), sourcePath, null, null, context, null);
                            return result.SetFailed(OperationStatus.Conflict);
                        }

                        // Marks the move as done. The finally reads result.Count to decide whether
                        // the after-event context comes from the target or the source path.
                        result.SetSucess(1);

                        // Bookkeeping runs only when the accessor is active, the old info is
                        // known, and both the moved item and its new parent have file ids.
                        if (engine.FileSystemAccessor.IsActive && remoteItemInfo != null
                            && ParentIdResolver.TryGetFileId(targetPath, out ulong? fileId)
                            && ParentIdResolver.TryGetFileId(Path.GetDirectoryName(targetPath), out ulong? newParentId))
                        {
                            string newName = Path.GetFileName(targetPath);
                            // For a file, the stored info gets the new parent and name, and the
                            // accessor entry is renamed from old to new. The remote id is then
                            // written again, marked in sync only when the placeholder reports no
                            // modified data.
                            if (itemType == FileSystemItemType.File)
                            {
                                remoteItemInfo.ParentId = newParentId;
                                remoteItemInfo.Name = newName;
                                await engine.FileSystemAccessor.RenameEntryAsync(fileId.Value, oldParentId.Value, oldName, newParentId.Value, newName, targetPath, remoteItemInfo.Serialize(), engine.CancellationTokenSource.Token);
                                bool modified = engine.Placeholders.GetFile(targetPath).GetPlaceholderInfo().ModifiedDataSize > 0;
                                PlaceholderItem.SetRemoteIdByPath(targetPath, remoteItemInfo, !modified, engine.CancellationTokenSource.Token);
                            }
                            else
                            {
                                // A folder only has its accessor entry saved under the new parent
                                // and name, and is then marked in sync.
                                await engine.FileSystemAccessor.SaveFolderEntryAsync(fileId.Value, newParentId.Value, newName, targetPath, engine.CancellationTokenSource.Token);
                                engine.Placeholders.GetFolder(targetPath).SetInSync(true, engine.CancellationTokenSource.Token);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    return result.SetException(ex);
                }
            }
            finally
            {
                // A context is built only once the item type is known. If the move stopped before
                // the attribute read, the after-event gets no context.
                WindowsOperationContextBase afterContext = null;
                if (itemType.HasValue)
                {
                    // After a successful move the placeholder lives at targetPath, so its
                    // properties are read there; otherwise they come from the source.
                    string contextPath = result.Count > 0 ? targetPath : sourcePath;
                    if (!string.IsNullOrEmpty(contextPath))
                    {
                        PlaceholderItem contextItem = engine.Placeholders.GetItemOfType(contextPath, itemType.Value);
                        afterContext = new WindowsOperationContextBase(remoteStorageItemId, contextItem.Properties);
                    }
                }

                // Notify subscribers about this change.
                await engine.OnItemsChangedAsync(new ItemsChangeAfterEventArgs(result, SyncDirection.Incoming, OperationType.Move, sourcePath, itemType,
                    new IMetadata[0], logger.ComponentName, remoteStorageItemId, engine, targetPath, afterContext, null, operationSource));
            }

            return result;
        }

        /// <summary>
        /// Reads changes from the remote storage since the last sync token and applies them to the user file system.
        /// </summary>
        public async Task<OperationResult> ProcessChangesAsync(CancellationToken cancellationToken = default)
        {
            // Starts as Success. Each processed change's result is merged into it and its count
            // added.
            OperationResult result = new OperationResult(OperationStatus.Success);
            // The engine's token and the caller's token are linked so either can stop the pass,
            // and the linked source is disposed when the pass ends.
            using (CancellationTokenSource linkedCts = CancellationTokenSource.CreateLinkedTokenSource(engine.CancellationTokenSource.Token, cancellationToken))
            {
                CancellationToken token = linkedCts.Token;
                if (token.IsCancellationRequested)
                    return result.SetFailed(OperationStatus.Cancelled);

                // A stopping or stopped engine is not asked for changes.
                if (engine.State == EngineState.Stopping || engine.State == EngineState.Stopped)
                    return result.SetFailed(OperationStatus.Failed, StringTable.DecodedText343());

                // Only a folder handler runs the pass. A file handler logs and returns
                // NotSupported with a string-table message.
                if (!isFolder)
                {
                    string message = StringTable.DecodedText410();
                    logger.LogDebug(StringTable.DecodedText411() + message, physicalPath, null, null, null);
                    return result.SetFailed(OperationStatus.NotSupported, message);
                }

                logger.LogDebug(StringTable.DecodedText414(), engine.Path, null, null, null);
                Stopwatch stopwatch = Stopwatch.StartNew();

                // Changes are read relative to the root placeholder, its remote id and its
                // properties, whatever folder this handler was built for.
                PlaceholderItem rootItem = engine.Placeholders.GetRootItem();
                rootItem.TryGetRemoteStorageItemId(out byte[] rootItemId);
                IFileSystemItem rootFolder = await engine.GetFileSystemItemAsync(rootItemId, FileSystemItemType.Folder, new ContextWindows(engine.Path), logger);

                // If the root has no stored token, an empty string is passed to GetChangesAsync.
                string syncToken = string.Empty;
                if (((IDictionary<string, IDataItem>)rootItem.Properties).TryGetValue(StringTable.DecodedText197(), out IDataItem syncTokenItem))
                {
                    syncTokenItem.TryGetValue<string>(out syncToken);
                }
                logger.LogDebug(StringTable.DecodedText415() + syncToken, rootItem.Path, null, null, null);

                // The remote root folder returns the changes since the token, along with the new
                // token that is saved after the loop.
                IChanges changes = await (rootFolder as ISynchronizationCollection).GetChangesAsync(syncToken, true, null, token);
                // Changes held for items resumed since the last run come first, then the new ones.
                foreach (ChangedItem change in engine.SyncService.IncomingPooling.TakeResumedChanges(token).Concat(changes))
                {
                    // Changes skipped by the continue statements below never reach the totals.
                    OperationResult itemResult = new OperationResult(OperationStatus.Success);
                    IMetadata metadata = change?.Metadata;
                    OperationType operationType = OperationType.Update;
                    string itemPath = null;
                    // Chosen before the try. A change with no metadata, or with folder metadata,
                    // counts as a folder.
                    FileSystemItemType itemType = metadata is IFileMetadata ? FileSystemItemType.File : FileSystemItemType.Folder;

                    try
                    {
                        try
                        {
                            if (token.IsCancellationRequested)
                                return result.SetFailed(OperationStatus.Cancelled);

                            // A null change is skipped without affecting the result.
                            if (change == null)
                                continue;

                            // A change of an item whose incoming changes are paused (locked, or its
                            // delete completing) is kept, as the token moves past it, until it is resumed.
                            if (engine.SyncService.IncomingPooling.TryHold(await engine.Placeholders.ResolvePathAsync(metadata.RemoteStorageItemId, rootItemId), change))
                                continue;

                            // A deletion goes through a handler bound to the item's remote id,
                            // which resolves its own path.
                            if (change.ChangeType == Change.Deleted)
                            {
                                operationType = OperationType.Delete;
                                itemResult = await engine.ServerNotifications(metadata.RemoteStorageItemId, logger).DeleteAsync();
                            }
                            else
                            {
                                // An unresolved path means the item has no local placeholder, so
                                // it is created in its parent, found by the parent's remote id.
                                itemPath = await engine.Placeholders.ResolvePathAsync(metadata.RemoteStorageItemId, rootItemId);
                                // Items with a missing name, id or parent id are skipped. Their
                                // result is not added to the total, nor reported as an exception.
                                if (!ValidateNewItemsInfo(metadata).IsSuccess)
                                    continue;

                                if (string.IsNullOrEmpty(itemPath))
                                {
                                    operationType = OperationType.Create;
                                    itemResult = await engine.ServerNotifications(metadata.RemoteStorageParentItemId, logger).CreateAsync(new IMetadata[] { metadata });
                                }
                                else if (IsDestinationSame(itemPath, metadata))
                                {
                                    // IsDestinationSame is true when the local name or the
                                    // parent's id differs from the metadata, so the change becomes
                                    // a move to the new parent and name. Otherwise the item is
                                    // updated in place.
                                    operationType = OperationType.Move;
                                    itemResult = await engine.ServerNotifications(itemPath, logger).MoveToAsync(metadata.RemoteStorageParentItemId, metadata.Name, metadata);
                                }
                                else
                                {
                                    operationType = OperationType.Update;
                                    itemResult = await engine.ServerNotifications(itemPath, logger).UpdateAsync(change.Metadata);
                                }
                            }

                            // Both the status and the processed count of each item are merged into
                            // the pass result.
                            result.AddResult(itemResult);
                            result.Count += itemResult.Count;
                        }
                        catch (Exception ex)
                        {
                            // An exception from one change is recorded, and the loop moves on to
                            // the next change.
                            itemResult.SetException(ex);
                            result.AddResult(itemResult);
                        }
                    }
                    finally
                    {
                        // Any Exception result, whether thrown here or returned by a handler,
                        // raises an after-event from this loop.
                        if (itemResult.Status == OperationStatus.Exception)
                        {
                            // On the delete branch, or when the path was not resolved, there is no
                            // local item to read a context from.
                            WindowsOperationContextBase context = itemPath == null ? null
                                : new WindowsOperationContextBase(metadata?.RemoteStorageItemId, engine.Placeholders.GetItemOfType(itemPath, itemType).Properties);
                            await engine.OnItemsChangedAsync(new ItemsChangeAfterEventArgs(itemResult, SyncDirection.Incoming, operationType, itemPath, itemType,
                                new IMetadata[] { metadata }, logger.ComponentName, metadata?.RemoteStorageItemId, engine, null, context, null, default(OperationSource)));
                        }
                    }
                }

                // The new token is stored on the root only after the loop finishes. A cancellation
                // return inside the loop leaves the old token, so the next pass reads those
                // changes again.
                rootItem.Properties.AddOrUpdate(StringTable.DecodedText197(), changes.NewSyncToken);
                logger.LogDebug(StringTable.DecodedText416() + changes.NewSyncToken, rootItem.Path, null, null, null);

                stopwatch.Stop();
                // Logs the total processed count and the elapsed time for the whole pass.
                logger.LogDebug(string.Format(StringTable.DecodedText346(), result.Count, DurationFormatter.Format(stopwatch.Elapsed)), engine.Path, null, null, null);
                return result;
            }
        }

        /// <summary>
        /// Resolves the path of this item in the user file system.
        /// </summary>
        /// <returns>Path in the user file system.</returns>
        internal async Task<(string, OperationResult)> ResolveLocalPathAsync()
        {
            // A path given at construction, or one cached by an earlier call, always wins; the id
            // is looked up only when no path is held.
            if (string.IsNullOrEmpty(physicalPath))
            {
                // With neither a path nor an id there is nothing to resolve, so an Exception
                // result is returned.
                if (remoteStorageItemId == null)
                    return (null, new OperationResult(OperationStatus.Exception, 0, StringTable.DecodedText417()));

                (string path, OperationResult error) = await ResolvePathByIdAsync(engine, remoteStorageItemId);
                if (!error.IsSuccess)
                    return (null, error);
                if (path == null)
                    return (null, new OperationResult(OperationStatus.NotFound));

                // Cached so later calls on this handler skip the lookup.
                physicalPath = path;
            }
            return (physicalPath, new OperationResult(OperationStatus.Success));
        }

        internal static async Task<(string, OperationResult)> ResolvePathByIdAsync(EngineWindows engine, byte[] id)
        {
            // A null id cannot be looked up and gives an Exception result instead of a NotFound.
            if (id == null)
                return (null, new OperationResult(OperationStatus.Exception, 0, StringTable.DecodedText418()));

            (byte[] rootItemId, OperationResult error) = await GetRootItemIdAsync(engine);
            if (!error.IsSuccess)
                return (null, error);

            // The id is resolved relative to the root id. A null path means no local placeholder
            // carries that id, which is reported as NotFound.
            string path = await engine.Placeholders.ResolvePathAsync(id, rootItemId);
            if (path == null)
                return (null, new OperationResult(OperationStatus.NotFound));

            return (path, new OperationResult(OperationStatus.Success));
        }

        /// <summary>
        /// Reads the root id again on each call. A read failure turns the Windows error into an
        /// Exception result, and a root without a stored id gives an InvalidOperationException
        /// inside the result.
        /// </summary>
        internal static async Task<(byte[], OperationResult)> GetRootItemIdAsync(EngineWindows engine)
        {
            // The root id is read from this engine's root placeholder: a value kept for the whole
            // process would resolve the ids of one engine against the root of another.
            byte[] rootId = null;
            if (rootId == null)
            {
                PlaceholderItem placeholder = engine.Placeholders.GetRootItem();
                if (!placeholder.TryGetRemoteIdInternal(out rootId, out WindowsApi.ErrorInfo error))
                {
                    return (null, FailedOperationResult.Create(error, 0, null, OperationStatus.Exception));
                }
                if (rootId == null)
                {
                    return (null, new OperationResult(OperationStatus.Exception, 0, null, new InvalidOperationException(StringTable.DecodedText419())));
                }
                placeholder = null;
            }
            return (rootId, new OperationResult(OperationStatus.Success));
        }

        /// <summary>
        /// True when the item is not where the metadata places it. sameName holds when the local
        /// file name differs from the metadata name, ignoring case, and sameParent holds when the
        /// local parent's remote id differs from the metadata's parent id. For example, "a.txt"
        /// against "A.TXT" counts as equal, so only the parent is checked; if the parent's id
        /// cannot be read, false is returned.
        /// </summary>
        internal bool IsDestinationSame(string destinationPhysicalPath, IMetadata targetMetadata)
        {
            bool sameName = !Path.GetFileName(destinationPhysicalPath).Equals(targetMetadata.Name, StringComparison.InvariantCultureIgnoreCase);
            bool sameParent = false;
            if (!sameName)
            {
                string destinationParentPhysicalPath = Path.GetDirectoryName(destinationPhysicalPath);
                if (engine.Placeholders.GetFolder(destinationParentPhysicalPath).TryGetRemoteStorageItemId(out byte[] destinationParentRemoteStorageId))
                    sameParent = !destinationParentRemoteStorageId.SequenceEqual(targetMetadata.RemoteStorageParentItemId);
            }
            return sameName || sameParent;
        }

        /// <summary>
        /// For example, "a.txt" passes, while "", ".", "..", "x\y", "x/y" and "C:x" are rejected.
        /// This keeps Path.Combine from leaving the parent folder.
        /// </summary>
        private static bool IsPlainName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name != "." && name != ".."
                && name.IndexOfAny(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar, Path.VolumeSeparatorChar }) < 0;
        }

        /// <summary>
        /// Returns the first failing check as an Exception result, in this order: null metadata,
        /// empty name, missing or empty item id, missing or empty parent id. The messages for the
        /// two id checks have the item name appended.
        /// </summary>
        static OperationResult ValidateNewItemsInfo(IMetadata newFileInfo)
        {
            if (newFileInfo == null)
                return new OperationResult(OperationStatus.Exception, 0, StringTable.DecodedText59());
            if (string.IsNullOrEmpty(newFileInfo.Name))
                return new OperationResult(OperationStatus.Exception, 0, StringTable.DecodedText60());
            if (newFileInfo.RemoteStorageItemId == null || newFileInfo.RemoteStorageItemId.Length == 0)
                return new OperationResult(OperationStatus.Exception, 0, StringTable.DecodedText61() + newFileInfo.Name);
            if (newFileInfo.RemoteStorageParentItemId == null || newFileInfo.RemoteStorageParentItemId.Length == 0)
                return new OperationResult(OperationStatus.Exception, 0, StringTable.DecodedText62() + newFileInfo.Name);
            return new OperationResult(OperationStatus.Success);
        }
    }
}

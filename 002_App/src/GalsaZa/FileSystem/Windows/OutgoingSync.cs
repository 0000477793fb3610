/*
 * Pushes local changes in a synced folder tree out to the remote side in four phases: creations,
 * moves, updates and deletions, followed by a cleanup call on the engine's file system accessor.
 * Each phase first walks every entry under the engine root, or for deletions every entry id the
 * accessor tracks. It filters items by placeholder state, builds operation objects and keeps only
 * those for which the engine's OnItemsChangingAsync reports success. Queued operations then run
 * either through the engine's IBatch implementation in one call plus per-item local bookkeeping,
 * or one by one through a ClientNotificationHandler. Scans and runs go through ConcurrentRunner
 * with a concurrency limit, so results go into concurrent collections and counters are updated
 * with Interlocked.
 */
using App.Reflection;
using App.Storage;
using App.Sync;
using Localization;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GalsaZa.FileSystem.Windows
{
    /// <summary>
    /// Holds no per-run state beyond the constructor arguments; each ProcessAsync call rebuilds its
    /// operation lists from a fresh scan.
    /// </summary>
    public class OutgoingSync
    {
        /// <summary>
        /// Supplies the root path, placeholder lookups, the file system accessor, the cancellation
        /// source and the change-notification hook used by every phase.
        /// </summary>
        private readonly EngineWindows Engine;

		private readonly ILogger logger;

        /// <summary>
        /// Degree of parallelism passed to most ConcurrentRunner calls here; creation runs and
        /// non-batch update runs use Engine.MaxTransferConcurrentRequests instead.
        /// </summary>
        private readonly int maxTransferConcurrentRequests;

        internal OutgoingSync(EngineWindows engine, int maxTransferConcurrentRequests, ILogger logger)
        {
            this.Engine = engine;
            this.maxTransferConcurrentRequests = maxTransferConcurrentRequests;

            // Derives a component-specific logger; its ComponentName is passed into every
            // ItemsChangeQueueEventArgs raised by this class.
            this.logger = logger.CreateLogger(StringTable.DecodedText58());
        }

        /// <summary>
        /// Processes all outgoing (client-to-server) pending changes like file or folder create, move, update and delete.
        /// Call this method from a background thread to perform synchronization tasks.
        /// </summary>        
        /// <param name="cancellationToken">Cancellation token used to abort sync process or <see cref="CancellationToken.None"/>.
        /// </param>
		/// <exception cref="Exception">This method should be called when file system is in Running state.</exception>
        public async Task ProcessAsync(CancellationToken cancellationToken = default)
        {
            using CancellationTokenSource linkedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(Engine.CancellationTokenSource.Token, cancellationToken);

            // Linking means a cancel from either the engine's own source or the caller stops the
            // run; the linked source is disposed when the method returns.
            CancellationToken linkedCancellationToken = linkedCancellationTokenSource.Token;
            // An already-cancelled token makes the call return quietly, before the state check, so
            // no exception is thrown in that case even if the engine is stopped.
            if (!linkedCancellationToken.IsCancellationRequested)
            {
                // Running while the engine is stopping or stopped is refused with an exception;
                // any other state proceeds.
                if (Engine.State == EngineState.Stopping || Engine.State == EngineState.Stopped)
                {
                    throw new Exception(StringTable.DecodedText343());
                }

                logger.LogDebug(StringTable.DecodedText344(), Engine.Path, null, null, null);

                long total = 0;

                // The stopwatch spans all five steps, and the final message reports the combined
                // count with the formatted elapsed time.
                Stopwatch sw = Stopwatch.StartNew();
                // Phases run strictly one after another, each rescanning the tree, so later phases
                // see placeholder states as left by earlier ones. The total is the sum of the five
                // returned counts, e.g. 2 creates + 0 moves + 3 updates + 1 delete + 0 cleanup
                // gives 6.
                total += await CreatedAsync(linkedCancellationToken);
                total += await MovedAsync(linkedCancellationToken);
                total += await UpdatedAsync(linkedCancellationToken);
                total += await DeletedAsync(linkedCancellationToken);
                // The cleanup count from the accessor is added to the same total as the sync
                // phases.
                total += await Engine.FileSystemAccessor.CleanupAsync(linkedCancellationToken);
                sw.Stop();

                logger.LogDebug(string.Format(StringTable.DecodedText346(), total, DurationFormatter.Format(sw.Elapsed)), Engine.Path, null, null, null);
            }
        }

        /// <summary>
        /// Reports how many outgoing operations a subtree would need without running any of them;
        /// DeltaTime is returned as zero on every path.
        /// </summary>
        internal async Task<(long Count, long DeltaTime)> SyncPathAsync(string path)
        {
            long count = 0L;
            long deltaTime = 0L;

            CancellationToken cancellationToken = Engine.CancellationTokenSource.Token;
            if (cancellationToken.IsCancellationRequested)
            {
                return (Count: count, DeltaTime: deltaTime);
            }

            // Uses only the engine's token, since this method takes none of its own.
            IEnumerable<Operation> operations = await GetOperationsAsync(path, cancellationToken);
            count = operations.Count();
            return (Count: count, DeltaTime: deltaTime);
        }

        /// <summary>
        /// Classifies each not-in-sync placeholder under path into create, update or move, without
        /// raising change notifications or running anything. Example: an item whose sync state
        /// reports new becomes a CreateOperation; a known item whose CheckSyncStateAsync returns
        /// false becomes a TransferOperation; one returning true is examined as a possible move.
        /// </summary>
        internal async Task<IEnumerable<Operation>> GetOperationsAsync(string path, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return Enumerable.Empty<Operation>();
            }
            ConcurrentDictionary<string, Operation> operations = new ConcurrentDictionary<string, Operation>();
            // Recursive enumeration of all entries below path, using the search pattern from the
            // string table.
            IEnumerable<string> entries = Directory.EnumerateFileSystemEntries(path, StringTable.DecodedText153(), SearchOption.AllDirectories);
            await ConcurrentRunner.RunAsync(entries, async delegate (string itemPath)
                {
                    // A clear InSync bit marks an item as locally changed; items that are in sync,
                    // have no readable placeholder state or are unknown to the placeholder
                    // registry are skipped.
                    if (!(PlaceholderItem.TryGetPlaceholderState(itemPath, out PlaceholderState? state) && (state.Value & PlaceholderState.InSync) == 0
                        && Engine.Placeholders.TryGetItem(itemPath, out PlaceholderItem placeholderItem)))
                    {
                        return;
                    }

                    Operation operation = null;
                    (bool success, bool? isNew, _) = await placeholderItem.GetSyncStateAsync();
                    // isNew is read only after success, so a failed state query produces no
                    // operation.
                    if (success && isNew.Value)
                    {
                        operation = new CreateOperation
                        {
                            UserFileSystemPath = itemPath,
                            ItemType = placeholderItem.GetItemType()
                        };
                    }
                    else if (success)
                    {
                        (bool checkSuccess, bool? checkResult, _) = await placeholderItem.CheckSyncStateAsync();
                        // A false check result routes to the update branch; true routes to the
                        // move branch, which yields null when no earlier location can be resolved.
                        if (checkSuccess && !checkResult.Value)
                        {
                            operation = await GetUpdateOperationAsync(placeholderItem, cancellationToken);
                        }
                        else if (checkSuccess)
                        {
                            operation = await GetMoveOperationAsync(placeholderItem, cancellationToken);
                        }
                    }

                    // Items for which no operation could be built are left out, and keying by path
                    // keeps one operation per entry.
                    if (operation != null)
                    {
                        operations.TryAdd(itemPath, operation);
                    }
                },
                (itemPath, exception) => logger.LogError(StringTable.DecodedText386(), itemPath, null, exception, null, null),
                maxTransferConcurrentRequests, cancellationToken);
            // The returned sequence is a lazy projection over the dictionary, so each enumeration
            // reads it again.
            return operations.Select((KeyValuePair<string, Operation> item) => item.Value);
        }

        /// <summary>
        /// Builds an update entry only when both the current USN and the remote storage id can be
        /// read; otherwise returns null.
        /// </summary>
        private async Task<Operation> GetUpdateOperationAsync(PlaceholderItem placeholderItem, CancellationToken cancellationToken)
        {
            Operation operation = null;
            string path = placeholderItem.Path;
            (bool success, long? usn, _) = await WindowsFileSystemItem.TryGetUsnAsync(path);
            if (success && placeholderItem.TryGetRemoteStorageItemId(out byte[] remoteStorageItemId))
            {
                TransferOperation updateOperation = new TransferOperation
                {
                    UserFileSystemPath = path,
                    ItemType = placeholderItem.GetItemType(),
                    RemoteStorageItemId = remoteStorageItemId
                };
                // ByteCount carries the USN captured now rather than a size, so a later comparison
                // can tell whether the file changed after this scan.
                updateOperation.ByteCount = usn.Value;
                operation = updateOperation;
            }
            return operation;
        }

        /// <summary>
        /// Reconstructs where a renamed or moved placeholder used to be, so the remote side can be
        /// told about the move. Returns null when the remote info, either file id or the old
        /// location cannot be found.
        /// </summary>
        internal async Task<Operation> GetMoveOperationAsync(PlaceholderItem placeholderItem, CancellationToken cancellationToken)
        {
            Operation operation = null;
            string path = placeholderItem.Path;
            // Reading the stored remote info depends on whether the accessor is active; a failed
            // read means no move is reported.
            if (!PlaceholderItem.TryGetRemoteItemInfo(path, Engine.FileSystemAccessor.IsActive, out RemoteItemInfo remoteItemInfo, out WindowsApi.ErrorInfo _))
            {
                return operation;
            }
            string parentPath = Path.GetDirectoryName(path);
            // newParentId is the file id of the current parent folder and fileId that of the item
            // itself; both must resolve.
            if (!(ParentIdResolver.TryGetFileId(parentPath, out ulong? newParentId) && ParentIdResolver.TryGetFileId(path, out ulong? fileId)))
            {
                return operation;
            }
            string newName = Path.GetFileName(path);
            ulong? oldParentId = null;
            string oldName = null;
            bool found;
            string sourcePath = null;
            // Files and folders find their old location differently. For a file, the remote info
            // keeps the old parent id and old name: if it says parent 17 and name x.txt and the
            // accessor maps 17 to a, the source becomes root\a\x.txt. For a folder, the accessor
            // is asked by the folder's own file id, so oldParentId and oldName stay null.
            if (placeholderItem is PlaceholderFile)
            {
                oldParentId = remoteItemInfo.ParentId;
                oldName = remoteItemInfo.Name;
                (bool parentFound, string parentFolderPath) = await Engine.FileSystemAccessor.TryGetEntryPathAsync(oldParentId.Value, cancellationToken);
                found = parentFound;
                if (found)
                {
                    sourcePath = Path.Combine(Engine.Path, parentFolderPath, oldName);
                }
            }
            else
            {
                (bool itemFound, string itemPath) = await Engine.FileSystemAccessor.TryGetEntryPathAsync(fileId.Value, cancellationToken);
                found = itemFound;
                if (found)
                {
                    sourcePath = Path.Combine(Engine.Path, itemPath);
                }
            }

            // The operation's UserFileSystemPath is the old location and TargetUserFileSystemPath
            // the current one, with the target folder's remote id taken from the current parent.
            if (found)
            {
                // Null when the parent lies outside this engine's drive.
                byte[] parentPathStorageId = GetStorageId(parentPath);
                MoveOperation2 moveOperation = new MoveOperation2
                {
                    UserFileSystemPath = sourcePath,
                    ItemType = remoteItemInfo.ItemType,
                    RemoteStorageItemId = remoteItemInfo.RemoteStorageItemId
                };
                moveOperation.SetOldName(oldName);
                moveOperation.SetRemoteItemInfo(remoteItemInfo);
                moveOperation.SetOldParentId(oldParentId);
                moveOperation.TargetUserFileSystemPath = path;
                moveOperation.TargetFolderRemoteStorageItemId = parentPathStorageId;
                moveOperation.SetFileId(fileId.Value);
                moveOperation.SetNewName(newName);
                moveOperation.SetNewParentId(newParentId.Value);
                operation = moveOperation;
            }
            return operation;
        }

        /// <summary>
        /// Runs the creation phase: collects new items, runs each through the engine's client
        /// notification handler by item type, and returns the summed result counts.
        /// </summary>
        private async Task<long> CreatedAsync(CancellationToken cancellationToken)
        {
            logger.LogDebug(StringTable.DecodedText390(), Engine.Path, null, null, null);
            long total = 0L;
            long count = 0L;
            // Returns before starting the stopwatch when cancelled; a cancel after the scan
            // returns 0 with nothing run.
            if (cancellationToken.IsCancellationRequested)
            {
                return count;
            }
            Stopwatch sw = Stopwatch.StartNew();
            try
            {
                IEnumerable<Operation> createOperations = await GetCreateOperations(cancellationToken);
                if (cancellationToken.IsCancellationRequested)
                {
                    return 0L;
                }
                await ConcurrentRunner.RunAsync(createOperations, async delegate (Operation operation)
                    {
                        // Counts are summed with Interlocked because the runner calls this
                        // delegate concurrently.
                        Interlocked.Add(ref count, (await Engine.GetClientNotificationHandler(operation.UserFileSystemPath, logger).RunItemTypeOperationAsync(operation.ItemType, cancellationToken)).Count);
                    },
                    (operation, exception) => logger.LogError(StringTable.DecodedText388(), operation.UserFileSystemPath, null, exception, null, null),
                    Engine.MaxTransferConcurrentRequests, cancellationToken);
                sw.Stop();
                // total is the number of queued operations and count the sum of handler counts, so
                // the message shows results against attempts, e.g. 3 of 4.
                total = createOperations.Count();
                if (count > 0)
                {
                    logger.LogMessage(string.Format(StringTable.DecodedText391(), count, total, DurationFormatter.Format(sw.Elapsed)), null, null, null, null);
                }
            }
            catch (Exception ex)
            {
                // Any failure in scanning or running is logged and swallowed, and the count
                // gathered so far is returned, so later phases in ProcessAsync still run.
                logger.LogError(ex.Message, null, null, ex, null, null);
            }
            return count;
        }

		/// <summary>
		/// Finds placeholders whose sync state says new and asks the engine whether each creation
		/// may proceed, keying accepted ones by path.
		/// </summary>
		private async Task<IEnumerable<Operation>> GetCreateOperations(CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return Enumerable.Empty<Operation>();
            }
            ConcurrentDictionary<string, Operation> operations = new ConcurrentDictionary<string, Operation>();
            await ConcurrentRunner.RunAsync(Directory.EnumerateFileSystemEntries(Engine.Path, StringTable.DecodedText153(), SearchOption.AllDirectories), async delegate (string path)
                {
                    // Unlike the other scans, no placeholder-state filter is applied first; the
                    // registry lookup and the sync state decide.
                    if (!Engine.Placeholders.TryGetItem(path, out PlaceholderItem placeholderItem))
                    {
                        return;
                    }
                    (bool success, bool? isNew, _) = await placeholderItem.GetSyncStateAsync();
                    if (!(success && isNew.Value))
                    {
                        return;
                    }
                    string parentPath = Path.GetDirectoryName(path);
                    // The context carries no remote id because the item has none yet.
                    WindowsOperationContextBase operationContext = new WindowsOperationContextBase(null, placeholderItem.Properties);
                    IMetadata metadata = CreateMetadata(path, placeholderItem.GetItemType());
                    // The event is raised against the parent folder as a Create of one item whose
                    // metadata holds just the item's name.
                    ItemsChangeQueueEventArgs itemsChangeQueueEventArgs = new ItemsChangeQueueEventArgs(SyncDirection.Outgoing, OperationType.Create, parentPath, FileSystemItemType.Folder, new IMetadata[] { metadata }, logger.ComponentName, null, Engine, null, operationContext);
                    PlaceholderFolder parentFolder = Engine.Placeholders.GetFolder(parentPath);
                    // The parent folder's properties are attached so handlers see both the new
                    // item and the folder it lands in.
                    itemsChangeQueueEventArgs.Parent = new ChangeEventItem(null, parentPath, FileSystemItemType.Folder, null, null, parentFolder.Properties);
                    // Only creations the engine accepts are queued; a rejected one is left out
                    // without a log entry.
                    if ((await Engine.OnItemsChangingAsync(itemsChangeQueueEventArgs)).IsSuccess)
                    {
                        operations.TryAdd(path, new CreateOperation
                        {
                            UserFileSystemPath = path,
                            ItemType = placeholderItem.GetItemType()
                        });
                    }
                },
                (path, exception) => logger.LogError(StringTable.DecodedText367(), path, null, exception, null, null),
                maxTransferConcurrentRequests, cancellationToken);
            return operations.Select((KeyValuePair<string, Operation> item) => item.Value);
        }

        /// <summary>
        /// Builds the minimal metadata for a create notification: file or folder by itemType, named
        /// from the last path segment, e.g. C:\root\a\b.txt gives b.txt.
        /// </summary>
        private IMetadata CreateMetadata(string path, FileSystemItemType itemType)
        {
            IMetadata metadata;
            if (itemType == FileSystemItemType.File)
            {
                metadata = new FileMetadata();
            }
            else
            {
                metadata = new FolderMetadata();
            }
            metadata.Name = Path.GetFileName(path);
            return metadata;
        }

        /// <summary>
        /// Runs the move phase and returns the summed completion counts; in the batch path only
        /// local records are updated per item.
        /// </summary>
        private async Task<long> MovedAsync(CancellationToken cancellationToken)
        {
            logger.LogDebug(StringTable.DecodedText395(), Engine.Path, null, null, null);
            long total = 0L;
            long count = 0L;
            if (cancellationToken.IsCancellationRequested)
            {
                return 0L;
            }
            Stopwatch sw = Stopwatch.StartNew();
            try
            {
                // Scanning completes before any move runs, so every move in a pass comes from one
                // snapshot of the tree.
                IEnumerable<MoveOperation2> moveOperations = await GetMoveOperations(cancellationToken);
                if (cancellationToken.IsCancellationRequested)
                {
                    return 0L;
                }
                // With an IBatch engine all moves go out in one call; each operation's Result then
                // says whether the local move should be recorded.
                if (Engine is IBatch batch)
                {
                    await batch.MoveAsync(moveOperations, cancellationToken);
                    await ConcurrentRunner.RunAsync(moveOperations, async delegate (MoveOperation2 operation)
                        {
                            // RecordMoveAsync updates local tracking with the old and new parent
                            // ids and names; operations not marked SetInSync are left for a later
                            // pass.
                            if (operation.Result.SetInSync)
                            {
                                await new ClientNotificationHandler(operation.UserFileSystemPath, operation.GetRemoteItemInfo(), Engine, logger).RecordMoveAsync(operation.GetNewParentId(), operation.TargetUserFileSystemPath, operation.GetFileId(), operation.GetNewName(), operation.GetOldParentId(), operation.GetOldName(), cancellationToken);
                            }
                        },
                        (operation, exception) => logger.LogError(StringTable.DecodedText370(), operation.UserFileSystemPath, operation.TargetUserFileSystemPath, exception, null, null),
                        maxTransferConcurrentRequests, cancellationToken);
                }
                else
                {
                    // Without batching, each move is completed individually through
                    // MoveToCompletionAsync, which receives both old and new identifiers plus a
                    // MoveContext built from the item's placeholder properties.
                    await ConcurrentRunner.RunAsync(moveOperations, async delegate (MoveOperation2 operation)
                        {
                            // The placeholder is looked up by the source path stored in
                            // UserFileSystemPath.
                            PlaceholderItem placeholderItem = Engine.Placeholders.GetItemOfType(operation.UserFileSystemPath, operation.ItemType);
                            MoveContext moveContext = new MoveContext(operation.RemoteStorageItemId, operation.UserFileSystemPath, operation.TargetUserFileSystemPath, placeholderItem.Properties);
                            InSyncResultContext inSyncContext = new InSyncResultContext();
                            OperationResult opResult = await new ClientNotificationHandler(operation.UserFileSystemPath, operation.GetRemoteItemInfo(), Engine, logger).MoveToCompletionAsync(operation.TargetUserFileSystemPath, operation.TargetFolderRemoteStorageItemId, operation.GetFileId(), operation.GetNewName(), operation.GetNewParentId(), operation.GetOldParentId(), operation.GetOldName(), moveContext, inSyncContext, cancellationToken);
                            Interlocked.Add(ref count, opResult.Count);
                        },
                        (operation, exception) => logger.LogError(StringTable.DecodedText372(), operation.UserFileSystemPath, operation.TargetUserFileSystemPath, exception, null, null),
                        maxTransferConcurrentRequests, cancellationToken);
                }
                sw.Stop();
                total = moveOperations.Count();
                // Unlike the create and update phases, the summary is logged whenever any move was
                // queued, even if count is zero.
                if (total > 0)
                {
                    logger.LogMessage(string.Format(StringTable.DecodedText396(), count, total, DurationFormatter.Format(sw.Elapsed)), null, null, null, null);
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex.Message, null, null, ex, null, null);
            }
            return count;
        }

		/// <summary>
		/// Same move detection as GetMoveOperationAsync, but scanning the whole engine root, also
		/// requiring the Placeholder bit, and raising a Move change notification before queueing.
		/// </summary>
		private async Task<IEnumerable<MoveOperation2>> GetMoveOperations(CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return Enumerable.Empty<MoveOperation2>();
            }
            ConcurrentDictionary<string, MoveOperation2> operations = new ConcurrentDictionary<string, MoveOperation2>();
            await ConcurrentRunner.RunAsync(Directory.EnumerateFileSystemEntries(Engine.Path, StringTable.DecodedText153(), SearchOption.AllDirectories), async delegate (string path)
                {
                    string sourcePath = null;
                    // Both bits are tested: Placeholder must be set and InSync clear, e.g. a state
                    // with only the Placeholder bit passes while one with both bits set is
                    // skipped.
                    if (!(PlaceholderItem.TryGetPlaceholderState(path, out PlaceholderState? state) && (state.Value & PlaceholderState.InSync) == 0 && (state.Value & PlaceholderState.Placeholder) != 0
                        && Engine.Placeholders.TryGetItem(path, out PlaceholderItem placeholderItem)))
                    {
                        return;
                    }
                    (bool success, bool? isNew, _) = await placeholderItem.GetSyncStateAsync();
                    // Only items that already exist remotely can move; new items belong to the
                    // creation phase.
                    if (!(success && !isNew.Value))
                    {
                        return;
                    }
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }
                    (bool checkSuccess, bool? checkResult, _) = await placeholderItem.CheckSyncStateAsync();
                    // A true check result is the move signal here; false results are left to the
                    // update phase.
                    if (!(checkSuccess && checkResult.Value))
                    {
                        return;
                    }
                    if (!PlaceholderItem.TryGetRemoteItemInfo(path, Engine.FileSystemAccessor.IsActive, out RemoteItemInfo remoteItemInfo, out WindowsApi.ErrorInfo _))
                    {
                        return;
                    }
                    string parentPath = Path.GetDirectoryName(path);
                    if (!(ParentIdResolver.TryGetFileId(parentPath, out ulong? newParentId) && ParentIdResolver.TryGetFileId(path, out ulong? fileId)))
                    {
                        return;
                    }
                    string name = Path.GetFileName(path);
                    ulong? oldParentId = null;
                    string oldName = null;
                    bool found;
                    // The old location is resolved as in GetMoveOperationAsync: by old parent id
                    // and name for files, by the folder's own id for folders.
                    if (placeholderItem is PlaceholderFile)
                    {
                        oldParentId = remoteItemInfo.ParentId;
                        oldName = remoteItemInfo.Name;
                        (bool parentFound, string parentFolderPath) = await Engine.FileSystemAccessor.TryGetEntryPathAsync(oldParentId.Value, cancellationToken);
                        found = parentFound;
                        if (found)
                        {
                            sourcePath = Path.Combine(Engine.Path, parentFolderPath, oldName);
                        }
                    }
                    else
                    {
                        (bool itemFound, string itemPath) = await Engine.FileSystemAccessor.TryGetEntryPathAsync(fileId.Value, cancellationToken);
                        found = itemFound;
                        if (found)
                        {
                            sourcePath = Path.Combine(Engine.Path, itemPath);
                        }
                    }
                    if (!found)
                    {
                        return;
                    }
                    byte[] parentPathStorageId = GetStorageId(parentPath);
                    MoveOperation2 operation = new MoveOperation2
                    {
                        UserFileSystemPath = sourcePath,
                        ItemType = remoteItemInfo.ItemType,
                        RemoteStorageItemId = remoteItemInfo.RemoteStorageItemId
                    };
                    operation.SetOldName(oldName);
                    operation.SetRemoteItemInfo(remoteItemInfo);
                    operation.SetOldParentId(oldParentId);
                    operation.TargetUserFileSystemPath = path;
                    operation.TargetFolderRemoteStorageItemId = parentPathStorageId;
                    operation.SetFileId(fileId.Value);
                    operation.SetNewName(name);
                    operation.SetNewParentId(newParentId.Value);
                    // The context carries the remote id and placeholder properties so handlers of
                    // the Move event can identify the item.
                    WindowsOperationContextBase operationContext = new WindowsOperationContextBase(operation.RemoteStorageItemId, placeholderItem.Properties);
                    // The event names the old path as the item and the current path as the target,
                    // with no metadata.
                    ItemsChangeQueueEventArgs itemsChangeQueueEventArgs = new ItemsChangeQueueEventArgs(SyncDirection.Outgoing, OperationType.Move, operation.UserFileSystemPath, operation.ItemType, new IMetadata[0], logger.ComponentName, operation.RemoteStorageItemId, Engine, operation.TargetUserFileSystemPath, operationContext);
                    if ((await Engine.OnItemsChangingAsync(itemsChangeQueueEventArgs)).IsSuccess)
                    {
                        // Keyed by the old path, so if two entries resolve to the same source only
                        // the first is kept.
                        operations.TryAdd(sourcePath, operation);
                    }
                },
                (path, exception) => logger.LogError(StringTable.DecodedText373(), path, null, exception, null, null),
                maxTransferConcurrentRequests, cancellationToken);
            return operations.Select((KeyValuePair<string, MoveOperation2> item) => item.Value);
        }

		/// <summary>
		/// Runs the update phase, returning how many batch results were flagged SetInSync, or the
		/// summed handler counts when updates run one by one.
		/// </summary>
		private async Task<long> UpdatedAsync(CancellationToken cancellationToken)
        {
            logger.LogDebug(StringTable.DecodedText397(), Engine.Path, null, null, null);
            long total = 0L;
            long count = 0L;
            if (cancellationToken.IsCancellationRequested)
            {
                return count;
            }
            Stopwatch sw = Stopwatch.StartNew();
            try
            {
                // The full scan finishes before any upload starts, so USNs are all captured before
                // the runs begin.
                IEnumerable<TransferOperation> updateOperations = await GetUpdateInfoAsync(cancellationToken);
                if (cancellationToken.IsCancellationRequested)
                {
                    return 0L;
                }
                if (Engine is IBatch batch)
                {
                    // The whole set is uploaded in one call; afterwards each result is checked on
                    // its own.
                    await batch.UpdateAsync(updateOperations, cancellationToken);
                    await ConcurrentRunner.RunAsync(updateOperations, async delegate (TransferOperation update)
                        {
                            if (update.Result.SetInSync)
                            {
                                // The file is opened with a right that allows changing its in-sync
                                // state and with full sharing so other handles are not blocked.
                                using (WindowsFileSystemItem item = WindowsFileSystemItem.OpenFile(update.UserFileSystemPath, FileApi.AccessSettings.WriteInSyncState, FileMode.Open, FileShare.Delete | FileShare.Read | FileShare.Write))
                                {
                                    long usn = await item.GetUsnAsync();
                                    // The USN changes whenever the file is written, so equality
                                    // with the value recorded at scan time shows nothing changed
                                    // during upload; only then is the item marked in sync,
                                    // otherwise it stays pending for the next run.
                                    if (usn == update.ByteCount)
                                    {
                                        PlaceholderItem.SetInSyncHandle(item.SafeHandle, true);
                                    }
                                }
                                // The counter is raised for each result flagged SetInSync, whether
                                // or not the USN matched.
                                Interlocked.Increment(ref count);
                            }
                        },
                        (update, exception) => logger.LogError(StringTable.DecodedText375(), update.UserFileSystemPath, null, exception, null, null),
                        maxTransferConcurrentRequests, cancellationToken);
                }
                else
                {
                    await ConcurrentRunner.RunAsync(updateOperations, async delegate (TransferOperation update)
                        {
                            // Without batching, ApplyPlaceholderAsync handles each item with a
                            // context carrying its remote id.
                            PlaceholderItem placeholderItem = Engine.Placeholders.GetItemOfType(update.UserFileSystemPath, update.ItemType);
                            WindowsOperationContextBase operationContext = new WindowsOperationContextBase(update.RemoteStorageItemId, placeholderItem.Properties);
                            Interlocked.Add(ref count, (await Engine.GetClientNotificationHandler(update.UserFileSystemPath, logger).ApplyPlaceholderAsync(placeholderItem, operationContext, cancellationToken)).Count);
                        },
                        (update, exception) => logger.LogError(StringTable.DecodedText377(), update.UserFileSystemPath, null, exception, null, null),
                        Engine.MaxTransferConcurrentRequests, cancellationToken);
                }
                // total counts queued updates; the summary is logged only when count is above
                // zero.
                total = updateOperations.Count();
                sw.Stop();
                if (count > 0)
                {
                    logger.LogMessage(string.Format(StringTable.DecodedText398(), count, total, DurationFormatter.Format(sw.Elapsed)), null, null, null, null);
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex.Message, null, null, ex, null, null);
            }
            return count;
        }

        /// <summary>
        /// Finds locally changed, hydrated placeholders and prepares upload operations, keeping
        /// those the engine's Update notification accepts.
        /// </summary>
        private async Task<IEnumerable<TransferOperation>> GetUpdateInfoAsync(CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return Enumerable.Empty<TransferOperation>();
            }
            ConcurrentDictionary<string, TransferOperation> operations = new ConcurrentDictionary<string, TransferOperation>();
            await ConcurrentRunner.RunAsync(Directory.EnumerateFileSystemEntries(Engine.Path, StringTable.DecodedText153(), SearchOption.AllDirectories), async delegate (string path)
                {
                    // Entries with the Offline attribute are skipped, as are entries whose
                    // attributes cannot be read.
                    if (!(WindowsFileSystemItem.TryGetAttributes(path, out FileAttributes? attributes) && (attributes.Value & FileAttributes.Offline) == 0))
                    {
                        return;
                    }
                    if (!(PlaceholderItem.TryGetPlaceholderState(path, out PlaceholderState? state) && (state.Value & PlaceholderState.InSync) == 0))
                    {
                        return;
                    }
                    // The Directory attribute decides the item type, so folders with a cleared
                    // InSync bit are queued too.
                    FileSystemItemType itemType = (attributes.Value & FileAttributes.Directory) != 0 ? FileSystemItemType.Folder : FileSystemItemType.File;
                    PlaceholderItem placeholderItem = Engine.Placeholders.GetItemOfType(path, itemType);
                    (bool success, WindowsApi.ErrorInfo _, byte[] data) = await PlaceholderItem.GetFileIdentityAsync(path, Engine.FileSystemAccessor, cancellationToken);
                    // Without the stored file identity there is no remote id to target, so the
                    // item is skipped.
                    if (!success)
                    {
                        return;
                    }
                    // Parsing depends on whether the accessor is active, the same flag used for
                    // remote info elsewhere.
                    RemoteItemInfo remoteItemInfo = RemoteItemInfo.ParseRemoteItemInfo(data, Engine.FileSystemAccessor.IsActive);
                    TransferOperation updateOperation = new TransferOperation
                    {
                        UserFileSystemPath = path,
                        ItemType = itemType,
                        RemoteStorageItemId = remoteItemInfo.RemoteStorageItemId,
                        // The usn read at scan time, compared after a batch upload (see GetUpdateOperationAsync).
                        ByteCount = (await WindowsFileSystemItem.TryGetUsnAsync(path)).Item2 ?? 0
                    };
                    WindowsOperationContextBase operationContext = new WindowsOperationContextBase(updateOperation.RemoteStorageItemId, placeholderItem.Properties);
                    ItemsChangeQueueEventArgs itemsChangeQueueEventArgs = new ItemsChangeQueueEventArgs(SyncDirection.Outgoing, OperationType.Update, updateOperation.UserFileSystemPath, updateOperation.ItemType, new IMetadata[0], logger.ComponentName, updateOperation.RemoteStorageItemId, Engine, null, operationContext);
                    if ((await Engine.OnItemsChangingAsync(itemsChangeQueueEventArgs)).IsSuccess)
                    {
                        operations.TryAdd(path, updateOperation);
                    }
                },
                (path, exception) => logger.LogError(StringTable.DecodedText378(), path, null, exception, null, null),
                maxTransferConcurrentRequests, cancellationToken);
            return operations.Select((KeyValuePair<string, TransferOperation> item) => item.Value);
        }

		/// <summary>
		/// Returns the remote id of a folder on this engine's drive, or null for paths outside it;
		/// whatever the remote-id lookup writes is returned as is.
		/// </summary>
		private byte[] GetStorageId(string fullPath)
        {
            byte[] storageId = null;
            if (Engine.IsThisDrivePath(fullPath))
            {
                new PlaceholderFolder(Engine, fullPath, Engine.FileSystemAccessor).TryGetRemoteIdInternal(out storageId, out WindowsApi.ErrorInfo _);
            }
            return storageId;
        }

        /// <summary>
        /// Detects items the accessor still tracks but that are gone locally, in two passes. The
        /// first walks every tracked folder id that still resolves on this drive and queues each
        /// child whose id no longer resolves there and whose recorded path holds no file. Folder
        /// ids that do not resolve have their stored relative path collected for the second pass,
        /// which queues whole folders. Operations use the CreateOperation type but are raised as
        /// Delete notifications.
        /// </summary>
        private async Task<IEnumerable<CreateOperation>> GetDeleteOperations(CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return Enumerable.Empty<CreateOperation>();
            }
            string pathRoot = Path.GetPathRoot(Engine.Path);
            // A volume handle opened with backup semantics lets ParentIdResolver turn file ids
            // back into paths; it stays open until both passes finish.
            using (SafeFileHandle volumeHandle = FileApi.CreateFile((DriveRoot)pathRoot, FileApi.AccessSettings.GenericRead, FileShare.Delete | FileShare.Read | FileShare.Write, null, FileMode.Open, CreateOptions.BackupSemantics, IntPtr.Zero))
            {
                ConcurrentBag<CreateOperation> deleteOperations = new ConcurrentBag<CreateOperation>();
                ConcurrentDictionary<string, ulong> recordIdsByPath = new ConcurrentDictionary<string, ulong>();
                IEnumerable<ulong> folderIds = Engine.FileSystemAccessor.EnumerateEntryIds();
                await ConcurrentRunner.RunAsync(folderIds, async delegate (ulong folderId)
                    {
                        // A folder id that maps to a path on this drive means the folder still
                        // exists, so only its children need checking.
                        if (ParentIdResolver.TryGetPathById(volumeHandle, folderId, out string folderPath) && Engine.IsThisDrivePath(folderPath))
                        {
                            // Each tracked child name is checked in its own concurrent run nested
                            // inside the folder run, both using the same limit.
                            IEnumerable<string> childNames = Engine.FileSystemAccessor.EnumerateEntryFiles(folderId);
                            await ConcurrentRunner.RunAsync(childNames, async delegate (string name)
                                {
                                    if (cancellationToken.IsCancellationRequested)
                                    {
                                        return;
                                    }
                                    string childPath = null;
                                    try
                                    {
                                        string path = Path.Combine(folderPath, name);
                                        (bool childFound, ulong? childId) = await Engine.FileSystemAccessor.TryReadIdAsync(folderId, name);
                                        // A name listed under the folder without a readable id is
                                        // logged and skipped.
                                        if (!childFound)
                                        {
                                            logger.LogMessage(StringTable.DecodedText488(), path, null, null, null);
                                            return;
                                        }
                                        // The child's id still resolves on this drive, so it
                                        // exists, possibly after a move, and is not a deletion.
                                        if (ParentIdResolver.TryGetPathById(volumeHandle, childId.Value, out childPath) && Engine.IsThisDrivePath(childPath))
                                        {
                                            return;
                                        }
                                        // A file at the recorded name also counts as present.
                                        if (File.Exists(path))
                                        {
                                            return;
                                        }
                                        (bool success, byte[] data, _) = await Engine.FileSystemAccessor.ReadDataWithStatusAsync(folderId, name, cancellationToken);
                                        // Without readable stored data there is no remote id to
                                        // delete, so the child is skipped with a message.
                                        if (!success)
                                        {
                                            logger.LogMessage(StringTable.DecodedText487(), path, null, null, null);
                                            return;
                                        }
                                        RemoteItemInfo remoteItemInfo = RemoteItemInfo.ParseRemoteItemInfo(data, Engine.FileSystemAccessor.IsActive);
                                        CreateOperation operation = new CreateOperation
                                        {
                                            ItemType = FileSystemItemType.File,
                                            UserFileSystemPath = path,
                                            RemoteStorageItemId = remoteItemInfo.RemoteStorageItemId
                                        };
                                        // The record id stored for a file is the parent folder's
                                        // id; the name from the path identifies the child within
                                        // it.
                                        operation.SetRecordId(folderId);
                                        operation.SetRemoteItemInfo(remoteItemInfo);
                                        PlaceholderItem placeholderItem = Engine.Placeholders.GetItemOfType(operation.UserFileSystemPath, operation.ItemType);
                                        WindowsOperationContextBase operationContext = new WindowsOperationContextBase(operation.RemoteStorageItemId, placeholderItem.Properties);
                                        ItemsChangeQueueEventArgs itemsChangeQueueEventArgs = new ItemsChangeQueueEventArgs(SyncDirection.Outgoing, OperationType.Delete, operation.UserFileSystemPath, operation.ItemType, new IMetadata[0], logger.ComponentName, operation.RemoteStorageItemId, Engine, null, operationContext);
                                        if ((await Engine.OnItemsChangingAsync(itemsChangeQueueEventArgs)).IsSuccess)
                                        {
                                            deleteOperations.Add(operation);
                                        }
                                    }
                                    catch (Exception exception)
                                    {
                                        // Errors per child are logged with the folder id and name
                                        // and do not stop the other children.
                                        logger.LogError(string.Format(StringTable.DecodedText489(), folderId, name), childPath, null, exception, null, null);
                                    }
                                },
                                (name, exception) => logger.LogError(StringTable.DecodedText383(), Path.Combine(folderPath, name), null, exception, null, null),
                                maxTransferConcurrentRequests, cancellationToken);
                        }
                        else
                        {
                            (bool found, string relativePath) = await Engine.FileSystemAccessor.TryGetEntryPathAsync(folderId, cancellationToken);
                            // A folder that can no longer be found by id but still has a stored
                            // relative path becomes a folder-deletion candidate, keyed by full
                            // path.
                            if (found)
                            {
                                string fullPath = ParentIdResolver.ToFullPath(relativePath, Engine.Path);
                                recordIdsByPath.TryAdd(fullPath, folderId);
                            }
                        }
                    },
                    (folderId, exception) => logger.LogError(string.Format(StringTable.DecodedText380(), folderId), null, null, exception, null, null),
                    maxTransferConcurrentRequests, cancellationToken);

                ConcurrentBag<string> scannedPaths = new ConcurrentBag<string>();
                // Candidates already queued as file deletions are excluded, and sorting puts a
                // parent before its descendants.
                IEnumerable<string> folderPaths = recordIdsByPath
                    .Select((KeyValuePair<string, ulong> item) => item.Key)
                    .Where((string folderPath) => !deleteOperations.Any((CreateOperation operation) => operation.UserFileSystemPath == folderPath))
                    .OrderBy((string folderPath) => folderPath);
                await ConcurrentRunner.RunAsync(folderPaths, async delegate (string path)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }
                        // Paths under an already queued folder are skipped. Example: after C:\r\a
                        // is handled, C:\r\a\ is recorded, so C:\r\a\b starts with it and is
                        // skipped, while C:\r\ab is not, because of the trailing separator.
                        if (scannedPaths.Any((string scanned) => path.StartsWith(scanned, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            return;
                        }
                        // The record id here is the folder's own id, unlike file entries.
                        ulong recordId = recordIdsByPath[path];
                        scannedPaths.Add(path + Path.DirectorySeparatorChar);
                        byte[] data = await Engine.FileSystemAccessor.ReadFileBytesAsync(recordId);
                        RemoteItemInfo remoteItemInfo = RemoteItemInfo.ParseRemoteItemInfo(data, Engine.FileSystemAccessor.IsActive);
                        CreateOperation operation = new CreateOperation
                        {
                            ItemType = FileSystemItemType.Folder,
                            UserFileSystemPath = path,
                            RemoteStorageItemId = remoteItemInfo.RemoteStorageItemId
                        };
                        operation.SetRecordId(recordId);
                        operation.SetRemoteItemInfo(remoteItemInfo);
                        PlaceholderItem placeholderItem = Engine.Placeholders.GetItemOfType(operation.UserFileSystemPath, operation.ItemType);
                        WindowsOperationContextBase operationContext = new WindowsOperationContextBase(operation.RemoteStorageItemId, placeholderItem.Properties);
                        ItemsChangeQueueEventArgs itemsChangeQueueEventArgs = new ItemsChangeQueueEventArgs(SyncDirection.Outgoing, OperationType.Delete, operation.UserFileSystemPath, operation.ItemType, new IMetadata[0], logger.ComponentName, operation.RemoteStorageItemId, Engine, null, operationContext);
                        if ((await Engine.OnItemsChangingAsync(itemsChangeQueueEventArgs)).IsSuccess)
                        {
                            deleteOperations.Add(operation);
                        }
                    },
                    (path, exception) => logger.LogError(StringTable.DecodedText382(), path, null, exception, null, null),
                    maxTransferConcurrentRequests, cancellationToken);
                // The first pass never enumerates children of a folder whose id fails to resolve,
                // so such a folder is queued as a single operation.
                return deleteOperations;
            }
        }

        /// <summary>
        /// Runs the deletion phase: removes local tracking after a batch delete, or completes each
        /// deletion through DeleteCompletionAsync.
        /// </summary>
        private async Task<long> DeletedAsync(CancellationToken cancellationToken)
        {
            logger.LogDebug(StringTable.DecodedText392(), Engine.Path, null, null, null);
            long total = 0L;
            long count = 0L;
            if (cancellationToken.IsCancellationRequested)
            {
                return 0L;
            }
            Stopwatch sw = Stopwatch.StartNew();
            try
            {
                IEnumerable<CreateOperation> deleteOperations = await GetDeleteOperations(cancellationToken);
                // total is taken before any deletion runs, so the summary reflects everything
                // queued even if execution later fails.
                total = deleteOperations.Count();
                if (Engine is IBatch batch)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return 0L;
                    }
                    // After the batch call, tracking is removed only for results flagged
                    // SetInSync, so rejected deletions are found again on the next run.
                    await batch.DeleteAsync(deleteOperations, cancellationToken);
                    await ConcurrentRunner.RunAsync(deleteOperations, async delegate (CreateOperation operation)
                        {
                            if (cancellationToken.IsCancellationRequested)
                            {
                                return;
                            }
                            if (!operation.Result.SetInSync)
                            {
                                return;
                            }
                            // Files are removed as a named entry under their parent's record;
                            // folders are removed by their own record id.
                            if (operation.ItemType == FileSystemItemType.File)
                            {
                                await Engine.FileSystemAccessor.DeleteEntryDataAsync(operation.GetRecordId(), Path.GetFileName(operation.UserFileSystemPath), cancellationToken);
                            }
                            else
                            {
                                await Engine.FileSystemAccessor.RemoveEntryAsync(operation.GetRecordId(), cancellationToken);
                            }
                        },
                        (operation, exception) => logger.LogError(StringTable.DecodedText384(), operation.UserFileSystemPath, null, exception, null, null),
                        maxTransferConcurrentRequests, cancellationToken);
                }
                else
                {
                    await ConcurrentRunner.RunAsync(deleteOperations, async delegate (CreateOperation operation)
                        {
                            PlaceholderItem placeholderItem = Engine.Placeholders.GetItemOfType(operation.UserFileSystemPath, operation.ItemType);
                            WindowsOperationContextBase operationContext = new WindowsOperationContextBase(operation.RemoteStorageItemId, placeholderItem.Properties);
                            InSyncResultContext inSyncContext = new InSyncResultContext();
                            // For files, the parent's record id and the name go in the second and
                            // third arguments; for folders, the folder's record id goes in the
                            // first and the others are null.
                            if (operation.ItemType == FileSystemItemType.File)
                            {
                                string name = Path.GetFileName(operation.UserFileSystemPath);
                                OperationResult fileResult = await new ClientNotificationHandler(operation.UserFileSystemPath, operation.GetRemoteItemInfo(), Engine, logger).DeleteCompletionAsync(null, operation.GetRecordId(), name, operationContext, inSyncContext, cancellationToken);
                                Interlocked.Add(ref count, fileResult.Count);
                            }
                            else
                            {
                                OperationResult folderResult = await new ClientNotificationHandler(operation.UserFileSystemPath, operation.GetRemoteItemInfo(), Engine, logger).DeleteCompletionAsync(operation.GetRecordId(), null, null, operationContext, inSyncContext, cancellationToken);
                                Interlocked.Add(ref count, folderResult.Count);
                            }
                        },
                        (operation, exception) => logger.LogError(StringTable.DecodedText384(), operation.UserFileSystemPath, null, exception, null, null),
                        maxTransferConcurrentRequests, cancellationToken);
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex.Message, null, null, ex, null, null);
            }
            // The stopwatch stops and the summary is written after the catch, so a summary still
            // appears when execution threw after operations were queued.
            sw.Stop();
            if (total > 0)
            {
                logger.LogMessage(string.Format(StringTable.DecodedText393(), count, total, DurationFormatter.Format(sw.Elapsed)), null, null, null, null);
            }
            return count;
        }
    }
}

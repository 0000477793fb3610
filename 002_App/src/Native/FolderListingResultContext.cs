/*
 * Answers a folder-listing request by turning blocks of child metadata from the client into
 * placeholders in the local folder m_path. On each ReturnChildrenAsync call, the block is filtered
 * and the remaining items are added to children. A delete filter is refreshed against the local
 * entries. Before, progress and after item-change events are raised around the native
 * TransferPlaceholders operation, and the new items are then written through the file system
 * accessor. The position and m_skippedCount fields carry over between calls so the native total
 * stays consistent across blocks, and both reset once the reported total is reached. ReportStatus
 * sends an empty placeholder transfer that carries only a status code.
 */
using App.Reflection;
using App.Storage;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;
using Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Diagnostics;

namespace Native
{
    /// <inheritdoc cref="IFolderListingResultContext" />
    class FolderListingResultContext : ConfirmationState, ContentReader, IFolderListingResultContext, IResultContext, IResultContextBase, ResultContextHelper
    {
        /// <summary>
        /// Pinned attribute of a file system item.
        /// </summary>
        const FileAttributes FileAttributePinned = (FileAttributes)0x80000;

        /// <summary>
        /// Path of the folder for which data is requested.
        /// </summary>
        readonly string m_path;

        /// <summary>
        /// Remote storage ID of the folder.
        /// </summary>
        readonly byte[] remotePathRoot;

        /// <summary>
        /// Folder items set through ReturnChildrenAsync by the client.
        /// </summary>
        List<IMetadata> children = new List<IMetadata>();

        /// <summary>
        /// Indicates that the folder had no local items when the children were returned.
        /// </summary>
        bool isEmptyFolder = false;

        /// <summary>
        /// Number of children skipped because they were already present in the folder.
        /// </summary>
        long m_skippedCount = 0;

        /// <summary>
        /// Number of children returned so far.
        /// </summary>
        long position = 0;
        
        /// <summary>
        /// In-progress operation.
        /// </summary>
        IOperationContext operationContext = null;

        /// <inheritdoc />
        internal FolderListingResultContext(
            CldApi.RequestData operationInfo,
            EngineWindows engine,
            string path,
            IOperationContext operationContext,
            CancellationToken cancellationToken)
            : base(operationInfo, engine, cancellationToken)
        {
            m_path = path;
            this.operationContext = operationContext;
            // The remote ID is read once here and used as the remote root of every event this
            // context raises.
            remotePathRoot = operationContext.RemoteStorageItemId;
        }

        /// <summary>
        /// Folder items set through ReturnChildrenAsync by the client.
        /// </summary>
        public List<IMetadata> GetChildren() => children;

        /// <summary>
        /// Indicates that the folder had no local items when the children were returned.
        /// </summary>
        public bool GetIsEmptyFolder() => isEmptyFolder;

        private void SetIsEmptyFolder(bool value) => isEmptyFolder = value;

        /// <summary>
        /// Transfers placeholders to the folder.
        /// </summary>
        /// <param name="chunk">Chunk of data.</param>
        /// <param name="placeholderTotalCount">Total count of placeholders.</param>
        /// <param name="flags">Flags.</param>
        /// <param name="completionStatus">Completion status.</param>
        /// <param name="entriesProcessed">Number of entries processed.</param>
        private void TransferPlaceholders(CldApi.CreatePlaceholderInfo[] chunk, long placeholderTotalCount, CldApi.PopulationFlags flags, NativeStatus completionStatus, out uint entriesProcessed)
        {
            
            // For an empty chunk the pointer stays zero, so the native call gets a null array with
            // a count of zero, and the finally block frees memory only when it was allocated.
            IntPtr pinnedChunk = IntPtr.Zero;
            try
            {
                if (chunk.Length > 0)
                {
                    // The memory comes from Marshal.AllocHGlobal, which is why the finally block
                    // releases it with Marshal.FreeHGlobal; the reported size is not used.
                    pinnedChunk = MarshalHelper.Pin(chunk, Marshal.AllocHGlobal, out int size, 0);
                }
                var param = CldApi.CF_OPERATION_PARAMETERS.Create(
                    new CldApi.CF_OPERATION_PARAMETERS.TRANSFERPLACEHOLDERS_BYVAL
                    {
                        PlaceholderArray = pinnedChunk,
                        PlaceholderCount = (uint)chunk.Length,
                        Flags = flags,
                        CompletionStatus = completionStatus,
                        PlaceholderTotalCount = placeholderTotalCount,
                    });

                ExecuteOperation(param, CldApi.CfOperationType.TransferPlaceholders);

                // The count returned to the caller is read from the TransferPlaceholders field of
                // param after the operation has run.
                entriesProcessed = param.TransferPlaceholders.EntriesProcessed;
            }
            finally
            {
                if (chunk.Length > 0)
                {
                    Marshal.FreeHGlobal(pinnedChunk);
                }
            }

        }



        /// <inheritdoc />
        public async Task<OperationResult> ReturnChildrenAsync(
            IMetadata[] aChildrenBlock, long childrenTotalCount, 
            bool disableOnDemandPopulation = true, CancellationToken cancellationToken = default)
        {
            // Starts as an in-sync success with zero entries. It is replaced by the before-event
            // result, then by the transfer count, and finally by a failing progress result or a
            // caught exception.
            OperationResult result = new OperationResult(OperationStatus.SuccessInSync, 0);

            if (aChildrenBlock == null)
                throw new ArgumentNullException(StringTable.DecodedText495(), StringTable.DecodedText496());
            // A block larger than the declared total is rejected before any work is done; for
            // example, 5 items with childrenTotalCount 3 throws.
            if (aChildrenBlock.Length > childrenTotalCount)
                throw new ArgumentOutOfRangeException(StringTable.DecodedText497(), childrenTotalCount, string.Format(StringTable.DecodedText498(), aChildrenBlock.Length, childrenTotalCount));

            // The linked token cancels when either the context token or the caller token does. It
            // is used only for filtering; the later steps take the caller token directly.
            CancellationTokenSource linkedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(
                this.cancellationToken, cancellationToken);
            try
            {
                CancellationToken linkedToken = linkedCancellationTokenSource.Token;

                // The filtered array can be shorter than the block; the number of dropped items is
                // added to m_skippedCount below.
                IMetadata[] newItems = await PlaceholderItem.FilterMetadataAsync(
                   engine, m_path, aChildrenBlock, OperationType.CfTransferPlaceholders, linkedToken);

                // The children list keeps growing across calls and is not cleared here, not even
                // when position resets.
                GetChildren().AddRange(newItems);

                var localfso = Directory.EnumerateFileSystemEntries(m_path, StringTable.DecodedText153());
                // The folder is checked before this block's placeholders are transferred, so
                // isEmptyFolder describes the folder as it was before this call.
                SetIsEmptyFolder(!localfso.Any());
                // The children of every block so far, so that a later block keeps an earlier one's placeholders.
                await IncomingPoolingSync.SetDeleteFilter(localfso, GetChildren(), engine, engine.Logger, cancellationToken);

                m_skippedCount = m_skippedCount + (aChildrenBlock.Length - newItems.Length);
                // Example with childrenTotalCount 10. A first block of 4 with 1 item filtered out
                // gives m_skippedCount 1 and a total of 9. A second block of 6 with 2 filtered out
                // gives 3 and a total of 7, which matches the 3 + 4 placeholders actually sent.
                long placeholderTotalCount = childrenTotalCount - m_skippedCount;

                CldApi.PopulationFlags flags = disableOnDemandPopulation
                    ? CldApi.PopulationFlags.DisableOnDemandPopulation
                    : CldApi.PopulationFlags.None;
                GCHandle[] stringHandles = null;
                byte[][] fileIdentityArray = null;
                CldApi.CreatePlaceholderInfo[] chunk = null;

                try
                {
                    (chunk, stringHandles, fileIdentityArray) =
                        await PlaceholderFolder.GetChildrenInfoAsync(engine.FileSystemAccessor.IsActive, ParentIdResolver.GetFileId(m_path), newItems);

                    try
                    {
                        try
                        {
                            var sw = Stopwatch.StartNew();
                            ItemsChangeBeforeEventArgs beforeEventArgs = new ItemsChangeBeforeEventArgs(SyncDirection.Incoming, OperationType.CfTransferPlaceholders, m_path, FileSystemItemType.Folder, newItems, engine.Logger.ComponentName, remotePathRoot, engine, null, operationContext, this, OperationSource.ExplorerIncomingChanges);
                            beforeEventArgs.Parent = new ChangeEventItem(remotePathRoot, m_path, FileSystemItemType.Folder, null, null, operationContext.Properties);
                            result = await engine.OnItemsChangingAsync(beforeEventArgs);

                            // A failing before-event returns before any transfer. The after-event
                            // and the handle release in the finally blocks still run, but position
                            // is not advanced and WriteChildrenAsync is skipped.
                            if (!result.IsSuccess)
                            {
                                return result;
                            }

                            TransferPlaceholders(chunk, placeholderTotalCount, flags, NativeStatus.STATUS_SUCCESS, out uint entriesProcessed);
                            result.SetSucess(entriesProcessed);

                            ItemsChangeProgressEventArgs progressEventArgs = new ItemsChangeProgressEventArgs(SyncDirection.Incoming, OperationType.CfTransferPlaceholders, m_path, FileSystemItemType.Folder, newItems, engine.Logger.ComponentName, remotePathRoot, engine, null, operationContext, this, OperationSource.ExplorerIncomingChanges);
                            // The reported position includes this block before the field itself is
                            // advanced below; for example, position 4 and a block of 6 report 10
                            // of childrenTotalCount.
                            progressEventArgs.Position = position + aChildrenBlock.Length;
                            progressEventArgs.Length = childrenTotalCount;
                            progressEventArgs.Parent = new ChangeEventItem(remotePathRoot, m_path, FileSystemItemType.Folder, null, null, operationContext.Properties);
                            OperationResult progressResult = await engine.OnItemsProgressAsync(progressEventArgs);
                            if (!progressResult.IsSuccess)
                            {
                                // A failing progress handler replaces the transfer result but does
                                // not undo the placeholders already sent.
                                result = progressResult;
                            }

                            sw.Stop();
                            engine.Logger.LogDebug(string.Format(StringTable.DecodedText553(), chunk.Length, DurationFormatter.Format(sw.Elapsed)), m_path);
                        }
                        catch (Exception ex)
                        {
                            // Exceptions from the events or the transfer are stored in result and
                            // reported through RiseError instead of propagating, so the
                            // after-event sees the failure and the method continues.
                            result.SetException(ex);
                            engine.RiseError(null, m_path, null, ex);
                        }
                    }
                    finally
                    {                    
                        ItemsChangeAfterEventArgs afterEventArgs = new ItemsChangeAfterEventArgs(result, SyncDirection.Incoming, OperationType.CfTransferPlaceholders, m_path, FileSystemItemType.Folder, newItems, engine.Logger.ComponentName, remotePathRoot, engine, null, operationContext, this, OperationSource.ExplorerIncomingChanges);
                        afterEventArgs.Parent = new ChangeEventItem(remotePathRoot, m_path, FileSystemItemType.Folder, null, null, operationContext.Properties);
                        await engine.OnItemsChangedAsync(afterEventArgs);
                    }
                }
                finally
                {
                    PlaceholderFolder.FreeMarshaledArray(stringHandles, engine.Logger);
                }

                // After the total is reached, both counters reset so the same context can list the
                // folder again from the start; blocks of 4 and 6 with total 10 reset after the
                // second.
                position = position + aChildrenBlock.Length;
                if (position >= childrenTotalCount)
                {
                    m_skippedCount = 0;
                    position = 0;
                }

                // This also runs when an exception was caught or the progress handler failed. It
                // writes the newItems of this block together with the file identities built for
                // them.
                await engine.FileSystemAccessor.WriteChildrenAsync(m_path, ParentIdResolver.GetFileId(m_path), operationInfo.FileIdentity, newItems, fileIdentityArray, cancellationToken);

                // If the folder has the pinned attribute, a queued Changed notification is raised
                // for each placeholder of this block. A cancellation between them returns
                // Cancelled, and the remaining placeholders get no notification.
                if (WindowsFileSystemItem.TryGetAttributes(m_path, out FileAttributes? attributes) && (attributes.Value & FileAttributePinned) != 0)
                {
                    foreach (CldApi.CreatePlaceholderInfo placeholder in chunk)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return result.SetFailed(OperationStatus.Cancelled);
                        }
                        engine.FileWatcher.RaiseQueuedChange(WatcherChangeTypes.Changed, System.IO.Path.Combine(m_path, placeholder.RelativeFileName));
                    }
                }
                
            }
            finally
            {
                linkedCancellationTokenSource?.Dispose();
            }

            return result;
        }


        /// <inheritdoc />
        public override void ReportStatus(CloudFileStatus status)
        {
            // Sends a transfer with a null array, zero counts and no flags, so only the status
            // code reaches the OS. Unlike the confirmation context, there is no once-only flag
            // here, so each call sends another operation.
            var param = CldApi.CF_OPERATION_PARAMETERS.Create(new CldApi.CF_OPERATION_PARAMETERS.TRANSFERPLACEHOLDERS_BYVAL
            {
                CompletionStatus = (NativeStatus)status.Code,
                PlaceholderArray = IntPtr.Zero,
                PlaceholderCount = 0,
                Flags = CldApi.PopulationFlags.None,
                PlaceholderTotalCount = 0,
            });

            ExecuteOperation(
                param,
                CldApi.CfOperationType.TransferPlaceholders,
                (uint)status);
        }
    }
}

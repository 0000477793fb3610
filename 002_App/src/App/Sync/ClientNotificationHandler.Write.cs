/*
 * Uploads the local changes at itemPath to remote storage and then marks the local placeholder as
 * in sync. The method checks for cancellation and looks up the item. It then opens a write handle,
 * which it keeps for the placeholder query, the size check and the in-sync flag. For a file it
 * decides whether content must be streamed or only metadata sent. Under an operation-tracker slot
 * it raises the before-change event and writes through the file or folder item returned by
 * GetItemAsync. It then checks the in-sync outcome and the final size before setting the flag. The
 * class's itemPath, placeholder, engine and logger fields carry the shared state.
 */
using App.Reflection;
using App.Storage;
using FileSystemCache;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;
using Localization;
using Microsoft.Win32.SafeHandles;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace App.Sync
{
    internal partial class ClientNotificationHandler : ClientNotificationBase, IClientNotifications
    {
        internal async Task<OperationResult> WriteToRemoteAsync(long expectedSize, IOperationContext ctx, CancellationToken token)
        {
            if (ctx == null)
            {
                throw new ArgumentNullException(StringTable.DecodedText504());
            }

            // The result starts as Failed with a count of 0, so any early return or exception
            // inside the try reports failure to the after-change event raised in finally.
            OperationResult result = new OperationResult(OperationStatus.Failed, 0, null, null, null);

            FileStream fileStream = null;

            // This return and the not-found return below come before the try, so no after-change
            // event is raised for them.
            if (token.IsCancellationRequested)
            {
                return result.SetFailed(OperationStatus.Cancelled, null);
            }

            FileSystemInfo fsItem = ChangeGuard.GetFileSystemInfo(itemPath);


            if (fsItem == null)
            {
                return result.SetFailed(OperationStatus.NotFound, null);
            }

            FileSystemItemType osType = fsItem is FileInfo ? FileSystemItemType.File : FileSystemItemType.Folder;

            IMetadata resultMetadata = null;

            try
            {
                // A single handle serves the placeholder read, the later size query and the
                // in-sync update. If the open fails, the returned errorInfo becomes the failure
                // result.
                using (SafeFileHandle srcFileHandle = WindowsFileSystemItem.OpenHandle(itemPath, FileApi.AccessSettings.GenericWrite, FileMode.Open, FileShare.Delete | FileShare.Read | FileShare.Write, out WindowsApi.ErrorInfo errorInfo))
                {
                    if (srcFileHandle.IsInvalid)
                    {
                        result = FailedOperationResult.Create(errorInfo, 0, StringTable.DecodedText505(), OperationStatus.Failed);
                        return result;
                    }

                    // Folders skip this block, so fileStream stays null for them and they always
                    // go through the metadata-only path.
                    if (fsItem is FileInfo)
                    {
                        if (!PlaceholderFile.GetPlaceholder(srcFileHandle, out FileDataSizeInfo ddSize, out errorInfo))
                        {
                            result = FailedOperationResult.Create(errorInfo, 0, StringTable.DecodedText545(), OperationStatus.Failed);
                            return result;
                        }

                        // A stream is opened when there is modified data, or when the Windows
                        // context reports a size that differs from the placeholder's modified
                        // size. Otherwise fileStream stays null, and that null later selects the
                        // UpdateMetadata operation type and a write with no content.
                        if (ddSize.ModifiedDataSize > 0 || (ctx is IWindowsOperationContext opCtx && opCtx.FileSize != ddSize.ModifiedDataSize))
                        {
                            try
                            {
                                // The sharing flags allow other writers and deleters while the
                                // stream is read. An IOException is turned into a failed result
                                // using its HResult.
                                fileStream = ((FileInfo)fsItem).Open(FileMode.Open, FileAccess.Read, FileShare.Delete | FileShare.Read | FileShare.Write);
                            }
                            catch (IOException ex)
                            {
                                result = FailedOperationResult.Create((WindowsApi.ErrorInfo)ex.HResult, 0, StringTable.DecodedText546(), OperationStatus.Failed);
                                return result;
                            }
                        }
                        else
                        {
                            logger.LogDebug(StringTable.DecodedText547(), itemPath, null, ctx, null, 646,
                                                        StringTable.DecodedText548(), StringTable.DecodedText509());
                        }
                    }

                    // Need to refresh file system info before getting metadata.
                    fsItem.Refresh();

                    IMetadata metadata = CreateMetadataFromContext(fsItem, ctx);

                    InSyncResultContext inSyncCtx = new InSyncResultContext();
                    // The tracker slot is disposed when this block ends, so the in-sync and size
                    // checks below run after it has been released.
                    using (var queueSlot = engine.OperationTracker.AcquirePrimary(token))
                    {
                        IFileSystemItem newItem = await GetItemAsync();

                        // opType follows whether content is being sent, not the item kind: a
                        // folder or a file with nothing to upload is reported as UpdateMetadata, a
                        // file with an open stream as Update.
                        OperationType opType = fileStream == null ? OperationType.UpdateMetadata : OperationType.Update;

                        // A failed before-change result is returned as is. The finally block still
                        // reports it in the after-change event.
                        result = await engine.OnItemsChangingAsync(new ItemsChangeBeforeEventArgs(SyncDirection.Upload, opType, itemPath, osType, new IMetadata[] { metadata }, logger.ComponentName, placeholder?.RemoteStorageItemId, engine, null, ctx, null, OperationSource.Client));

                        if (!result.IsSuccess)
                        {
                            return result;
                        }

                        if (newItem is IFile newFileItem)
                        {
                            // Progress arguments exist only when a stream is uploaded, since
                            // metadata-only writes send no content.
                            ItemsChangeProgressEventArgs args = fileStream == null ? null : new ItemsChangeProgressEventArgs(SyncDirection.Upload, OperationType.Update, itemPath, FileSystemItemType.File, new IMetadata[] { metadata },
                                                                                                logger.ComponentName, placeholder?.RemoteStorageItemId, engine, null, ctx, inSyncCtx, OperationSource.Client, null);
                            // The upload length comes from the metadata's Length and falls back to
                            // 0 when it is null.
                            resultMetadata = await newFileItem.WriteAsync((IFileMetadata)metadata, (fileStream == null ? null : new UploadProgressStream(fileStream, ((IFileMetadata)metadata).Length ?? 0, args, engine)), ctx, inSyncCtx, token);

                        }
                        else if (newItem is IFolder newFolderItem)
                        {
                            resultMetadata = await newFolderItem.WriteAsync((IFolderMetadata)metadata, ctx, inSyncCtx, token);
                        }
                        else
                        {
                            // An item that is neither IFile nor IFolder throws here. The catch
                            // turns that into an exception result.
                            throw new NotImplementedException(StringTable.DecodedText549());
                        }
                        engine.SyncService.IncomingPooling.ResumeItem(itemPath);
                        // Count is set to 1 on the result returned by OnItemsChangingAsync, which
                        // is reused as the running result.
                        result.Count = 1;
                    }

                    // inSyncCtx is filled in by the WriteAsync call. A failure recorded there
                    // replaces the current result.
                    if (!inSyncCtx.Result.IsSuccess)
                    {
                        result = inSyncCtx.Result;
                        return result;
                    }

                    // If the write did not ask for the item to be set in sync, the outcome is
                    // reported as Conflict and the placeholder flag is left untouched.
                    if (!inSyncCtx.SetInSync)
                    {
                        return result.SetFailed(OperationStatus.Conflict, null);
                    }

                    (bool sizeRead, long? currentDataSize) = await WindowsFileSystemItem.GetFileSizeAsync(srcFileHandle);
                    if (!sizeRead)
                    {
                        return result.SetFailed(OperationStatus.Failed, StringTable.DecodedText550());
                    }

                    // The size is compared with the caller's expectedSize, not with the uploaded
                    // length. For example, if 1000 bytes are expected but the handle now reports
                    // 1200, the local file changed and the in-sync flag is not set.
                    if (currentDataSize.Value != expectedSize)
                    {
                        // Do not update InSync state here. If file has been changed, it needs to synchronize properly or if file is created not complete. 
                        return result.SetFailed(OperationStatus.InvalidOperation, StringTable.DecodedText551());
                    }

                    if (!PlaceholderItem.TrySetInSyncHandle(srcFileHandle, true, out errorInfo))
                    {
                        result = FailedOperationResult.Create(errorInfo, 1, StringTable.DecodedText552(), OperationStatus.Failed);
                        return result;
                    }

                    // The error status is cleared only when it can be read and is currently set.
                    // Failing to clear it fails the whole operation with a count of 1.
                    if (PlaceholderItem.TryGetErrorStatus(itemPath, out bool clearFlag) && clearFlag)
                    {
                        if (!PlaceholderItem.SetErrorStatusByPath(itemPath, false, out WindowsApi.ErrorInfo errorStatusInfo))
                        {
                            result = FailedOperationResult.Create(errorStatusInfo, 1, StringTable.DecodedText150(), OperationStatus.Failed);
                            return result;
                        }
                    }
                    return result.SetSucess(1, null);
                }

            }
            catch (Exception ex)
            {
                return result.SetException(ex, null);
            }
            finally
            {
                // Closing here leaves the fileStream reference non-null, so the check below still
                // knows whether content was sent.
                fileStream?.Close();

                // The operation type in the after-change event follows whether a stream was
                // opened. The item type comes from osType, taken from the FileInfo check.
                FileSystemItemType osType2 = fileStream == null ? FileSystemItemType.Folder : FileSystemItemType.File;
                // When no write produced metadata, for example after an early failure, the
                // after-change event gets an empty array.
                IMetadata[] metadataResults = resultMetadata != null ? new IMetadata[] { resultMetadata } : new IMetadata[0];
                await engine.OnItemsChangedAsync(new ItemsChangeAfterEventArgs(result, SyncDirection.Upload, osType2 == FileSystemItemType.Folder ? OperationType.UpdateMetadata : OperationType.Update, itemPath, osType, metadataResults, logger.ComponentName, placeholder?.RemoteStorageItemId, engine, null, ctx, null, OperationSource.Client));
            }
        }
    }
}

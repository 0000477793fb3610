/*
 * Uploads a local item to remote storage and converts it into a placeholder, or sends an existing
 * placeholder on to validation. RunOperationAsync locks the optional target path and the item
 * path, looks up the placeholder, applies the outgoing filter and reads its sync state to choose
 * ProcessPlaceholderAsync (create) or ValidatePlaceholderAsync (update). ProcessPlaceholderAsync
 * builds metadata, resolves the parent's remote id, raises the before-change event and creates the
 * file or folder through the parent folder. It then copies back the remote id and ETags, checks
 * the in-sync result and size stability, and converts the local item. Both methods share the
 * itemPath, placeholder, engine and logger fields, and each raises an after-change event in its
 * finally block so that failures and exceptions are reported too.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Win32.SafeHandles;

using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;

using App.Reflection;
using App.Storage;
using FileSystemCache;
using Localization;

namespace App.Sync
{
	internal partial class ClientNotificationHandler : ClientNotificationBase, IClientNotifications
	{
		/// <summary>
		/// Creates a new local file or folder in the remote storage and converts it into a placeholder.
		/// </summary>
		private async Task<OperationResult> ProcessPlaceholderAsync(PlaceholderItem item, IOperationContext context, CancellationToken cancelToken)
		{
			OperationResult result = new OperationResult(OperationStatus.Success, 0, null, null, null);
			// Incoming pooling is resumed for the item here and again once the remote create
			// finishes.
			engine.SyncService.IncomingPooling.ResumeItem(itemPath);
			string path = Path.GetDirectoryName(itemPath);
			// These are declared outside the try so the finally block can still report them when
			// an early return or exception leaves them null.
			byte[] parentRemoteStorageItemId = null;
			var itemType = item.GetItemType();
			IMetadata metadata = null;
			IMetadata metadataCopy = null;

			try
			{
				if (cancelToken.IsCancellationRequested)
				{
					return result.SetFailed(OperationStatus.SyncCancelledByUser, null);
				}

				// Process filter. If the filter says this item should not be included, it is skipped.
				if (await engine.FilterAsync(SyncDirection.Outgoing, OperationType.Create, itemPath, itemType, null, context))
				{
					return result.SetFiltered(context.Filter);
				}

				// A null result means the item is gone, and the method stops with NotFound before
				// any handle is opened.
				FileSystemInfo fileInfo = ChangeGuard.GetFileSystemInfo(itemPath);
				if (fileInfo == null)
				{
					return result.SetFailed(OperationStatus.NotFound, null);
				}

				FileStream fileStream = null;
				try
				{
					using (SafeFileHandle fileHandle = WindowsFileSystemItem.OpenHandle(itemPath, FileApi.AccessSettings.Read, FileMode.Open, FileShare.Delete | FileShare.Read | FileShare.Write, out WindowsApi.ErrorInfo itemDescriptor))
					{
						if (fileHandle.IsInvalid)
						{
							// The failure is assigned to result as well as returned, so the
							// after-change event in the outer finally reports it.
							return result = FailedOperationResult.Create(itemDescriptor, 0, StringTable.DecodedText505(), OperationStatus.Success);
						}

						// The size stays 0 when it cannot be read, and a size of 0 turns off the
						// size-change check after upload.
						long fileSize = 0;
						(bool hasSize, long? size) sizeTuple = await WindowsFileSystemItem.GetFileSizeAsync(fileHandle);
						if (sizeTuple.hasSize)
						{
							fileSize = sizeTuple.size.Value;
						}

						// Open file for reading in case it needs to be sent to the server.
						if (fileInfo is FileInfo file)
						{
							try
							{
								// The stream allows shared read, write and delete so other
								// processes can keep using the file. If it cannot be opened, the
								// IOException is only logged and the upload goes ahead without
								// content.
								fileStream = file.Open(FileMode.Open, FileAccess.Read, FileShare.Delete | FileShare.Read | FileShare.Write);
							}
							catch (IOException)
							{
								logger.LogDebug(StringTable.DecodedText515(), itemPath, null, context, null, 308, StringTable.DecodedText516(), StringTable.DecodedText509());
							}
						}

						fileInfo.Refresh();
						metadata = CreateMetadata(fileInfo);

						// pathState is read before parentFound is checked, so
						// parentRemoteStorageItemId can be null in the ParentNotFound case that
						// the after-change event reports.
						bool parentFound = PlaceholderItem.TryGetRemoteItemInfo(path, engine.FileSystemAccessor.IsActive, out var pathState, out _);
						parentRemoteStorageItemId = pathState?.RemoteStorageItemId;
						if (!parentFound)
						{
							return result.SetFailed(OperationStatus.ParentNotFound, StringTable.DecodedText517());
						}

						IFileSystemItem fileItem = await engine.GetFileSystemItemAsync(parentRemoteStorageItemId, FileSystemItemType.Folder, new ContextWindows(path), logger);
						IFolder parentFolder = fileItem as IFolder;
						if (parentFolder == null)
						{
							throw new NotImplementedException(StringTable.DecodedText518());
						}

						InSyncResultContext inSyncContext = new InSyncResultContext();
						bool isSynced = false;

						// The primary operation slot is held only for the before-change event and
						// the remote create, and is released before the placeholder conversion.
						using (engine.OperationTracker.AcquirePrimary(cancelToken))
						{
							ItemsChangeBeforeEventArgs beforeArgs = new ItemsChangeBeforeEventArgs(
								SyncDirection.Outgoing, OperationType.Create, path, FileSystemItemType.Folder, new IMetadata[] { metadata },
								logger.ComponentName, parentRemoteStorageItemId, engine, null, context, null, OperationSource.Platform);
							var folder = engine.Placeholders.GetFolder(path);
							beforeArgs.Parent = new ChangeEventItem(parentRemoteStorageItemId, path, FileSystemItemType.Folder, null, null, folder.Properties);

							// A listener can stop the create here, and its failed result is
							// returned unchanged.
							result = await engine.OnItemsChangingAsync(beforeArgs);
							if (!result.IsSuccess)
							{
								return result;
							}

							if (metadata is IFileMetadata)
							{
								if (fileStream != null)
								{
									// Wrapping the stream reports upload progress against the
									// metadata length, which counts as 0 when that length is
									// unset.
									UploadProgressStream progressStream = new UploadProgressStream(fileStream, ((IFileMetadata)metadata).Length.GetValueOrDefault(),
										new ItemsChangeProgressEventArgs(SyncDirection.Outgoing, OperationType.Update, itemPath, FileSystemItemType.File, new IMetadata[] { metadata },
											logger.ComponentName, placeholder?.RemoteStorageItemId, engine, null, context, inSyncContext, OperationSource.Platform, null), engine);
									metadataCopy = await parentFolder.CreateFileAsync((IFileMetadata)metadata, progressStream, context, inSyncContext, cancelToken);
								}
								else
								{
									metadataCopy = await parentFolder.CreateFileAsync((IFileMetadata)metadata, fileStream, context, inSyncContext, cancelToken);
								}
								// A file is only marked in sync when its content was sent. If the
								// stream could not be opened, the placeholder is created without
								// the in-sync flag.
								isSynced = fileStream != null;
							}
							else
							{
								metadataCopy = await parentFolder.CreateFolderAsync((IFolderMetadata)metadata, context, inSyncContext, cancelToken);
								isSynced = true;
							}

							engine.SyncService.IncomingPooling.ResumeItem(itemPath);
						}

						// To preserve the new RemoteStorageItemId and ETags after placeholder creation,
						// we need to define these new values in metadata.
						if (metadataCopy != null)
						{
							// The remote id and ETags come back only in the returned copy, so they
							// are copied into metadata before the after-change event and the
							// conversion use it.
							metadata.RemoteStorageItemId = metadataCopy.RemoteStorageItemId;
							metadata.MetadataETag = metadataCopy.MetadataETag;
							if (metadata is IFileMetadata)
							{
								((IFileMetadata)metadata).ContentETag = (metadataCopy as IFileMetadata).ContentETag;
							}
						}

						// The remote folder reports its outcome through inSyncContext, so a
						// failure there replaces the overall result.
						if (!inSyncContext.Result.IsSuccess)
						{
							return result = inSyncContext.Result;
						}
						if (!inSyncContext.SetInSync)
						{
							return result.SetFailed(OperationStatus.PlaceholderStateNotSet, null);
						}

						// The file must not have changed its size while it was being uploaded.
						if (fileSize > 0)
						{
							(bool hasSize, long? size) sizeTupleB = await WindowsFileSystemItem.GetFileSizeAsync(fileHandle);
							// The handle opened at the start is queried again. For example, 1000
							// bytes before the upload and 1200 after fails with CorruptedSyncData
							// instead of marking stale content as synced. The check is skipped
							// when the size was 0 or unknown.
							if (sizeTupleB.hasSize && sizeTupleB.size.Value != fileSize)
							{
								return result.SetFailed(OperationStatus.CorruptedSyncData, StringTable.DecodedText519());
							}
						}

						(bool converted, WindowsApi.ErrorInfo convertError) descriptorTuple = await PlaceholderItem.CreatePlaceholderAsync(itemPath, engine.FileSystemAccessor, itemType, metadataCopy?.RemoteStorageItemId, null, isSynced, false, cancelToken);
						if (!descriptorTuple.converted)
						{
							return result = FailedOperationResult.Create(descriptorTuple.convertError, 0, StringTable.DecodedText510(), OperationStatus.Success);
						}

						// Success is set before the folder walk, so a cancellation during the walk
						// overrides it with SyncCancelledByUser.
						result.SetSucess(1, null);
						if (metadata is IFolderMetadata)
						{
							if (cancelToken.IsCancellationRequested)
							{
								return result.SetFailed(OperationStatus.SyncCancelledByUser, null);
							}

							// Let the file watcher process the folder content.
							string[] childNames = Directory.GetFileSystemEntries(itemPath);
							// Each entry is queued as a Created change for the file watcher, so a
							// new folder's contents are uploaded later as separate operations.
							// Cancellation is checked before each entry.
							foreach (string currentName in childNames)
							{
								if (cancelToken.IsCancellationRequested)
								{
									return result.SetFailed(OperationStatus.SyncCancelledByUser, null);
								}
								engine.FileWatcher.RaiseQueuedChange(WatcherChangeTypes.Created, currentName);
							}
						}

						return result;
					}
				}
				finally
				{
					// This runs after the using block has disposed the handle, so the stream is
					// closed on every exit path, including early returns.
					fileStream?.Close();
				}
			}
			catch (Exception error)
			{
				return result.SetException(error, null);
			}
			finally
			{
				// Notify that the operation has been completed.
				IMetadata[] metadataArray = metadata != null ? new IMetadata[] { metadata } : new IMetadata[0];
				// metadataArray is empty when the method fails before metadata is built.
				ItemsChangeAfterEventArgs afterArgs = new ItemsChangeAfterEventArgs(
					result, SyncDirection.Outgoing, OperationType.Create, path, FileSystemItemType.Folder, metadataArray,
					logger.ComponentName, parentRemoteStorageItemId, engine, null, context, null, OperationSource.Platform);
				var folderCopy = engine.Placeholders.GetFolder(path);
				afterArgs.Parent = new ChangeEventItem(parentRemoteStorageItemId, path, FileSystemItemType.Folder, null, null, folderCopy.Properties);

				await engine.OnItemsChangedAsync(afterArgs);
			}
		}

		/// <summary>
		/// Locks the item and either creates it in the remote storage or updates it, depending on its state.
		/// </summary>
		internal async Task<OperationResult> RunOperationAsync(OperationType EffectiveOperation, string TargetPath, CancellationToken Cancellation)
		{
			OperationResult currentResult = new OperationResult(OperationStatus.Success, 0, null, null, null);
			WindowsOperationContextBase operationContext = null;
			FileSystemItemType? itemType = null;
			ItemAccessLock pathLease = null;

			try
			{
				if (Cancellation.IsCancellationRequested)
				{
					return currentResult.SetFailed(OperationStatus.SyncCancelledByUser, null);
				}

				if (TargetPath != null)
				{
					// The target path lock is held until the finally block, while the item path
					// lock is released at the end of its using block.
					pathLease = engine.ItemLocks.TryLock(TargetPath);
					if (!pathLease.IsAcquired)
					{
						return currentResult.SetFailed(OperationStatus.Locked, null);
					}
				}

				using (ItemAccessLock itemLease = engine.ItemLocks.TryLock(itemPath))
				{
					// A lock that is already held is not waited on, and the call fails at once
					// with Locked.
					if (!itemLease.IsAcquired)
					{
						return currentResult.SetFailed(OperationStatus.Locked, null);
					}

					if (!engine.Placeholders.TryGetItem(itemPath, out PlaceholderItem placeholder))
					{
						return currentResult.SetFailed(OperationStatus.NotFound, null);
					}

					operationContext = new WindowsOperationContextBase(null, placeholder.Properties);
					itemType = placeholder.GetItemType();
					if (await engine.FilterAsync(SyncDirection.Outgoing, OperationType.Update, itemPath, itemType.Value, null, operationContext))
					{
						return currentResult.SetFiltered(operationContext.Filter);
					}

					var placeholderState = await placeholder.GetSyncStateAsync();
					// Item1 says whether the state could be read, and Item3 holds the error when
					// it could not.
					if (!placeholderState.Item1)
					{
						return currentResult = FailedOperationResult.Create(placeholderState.Item3, 0, StringTable.DecodedText514(), OperationStatus.Success);
					}

					// A true Item2 sends the item down the create path and false sends it to
					// validation. A null Item2 here throws, and the catch turns that into an
					// exception result.
					if (placeholderState.Item2.Value)
					{
						// The parameter is overwritten so the after-change event in the finally
						// block reports the operation actually done. In the create path, listeners
						// get this event as well as the one raised by ProcessPlaceholderAsync.
						EffectiveOperation = OperationType.Create;
						return currentResult = await ProcessPlaceholderAsync(placeholder, operationContext, Cancellation);
					}

					EffectiveOperation = OperationType.Update;
					return currentResult = await ValidatePlaceholderAsync(placeholder, operationContext, Cancellation);
				}
			}
			catch (Exception pendingError)
			{
				return currentResult.SetException(pendingError, null);
			}
			finally
			{
				pathLease?.Dispose();
				// The event is raised even on lock, filter or exception failures. itemType is null
				// if the placeholder was never found.
				await engine.OnItemsChangedAsync(new ItemsChangeAfterEventArgs(
					currentResult, SyncDirection.Outgoing, EffectiveOperation, itemPath, itemType, new IMetadata[0],
					logger.ComponentName, this.placeholder?.RemoteStorageItemId, engine, TargetPath, operationContext, null, OperationSource.Platform));
			}
		}
	}
}

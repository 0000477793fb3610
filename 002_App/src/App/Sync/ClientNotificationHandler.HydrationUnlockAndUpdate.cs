/*
 * Handles client notifications for the single item at itemPath: hydrating or dehydrating it,
 * unlocking it in remote storage, and applying remote changes to its placeholder. Each path builds
 * an OperationResult and turns exceptions into that result instead of throwing. The dehydration
 * and unlock paths first raise OnItemsChangingAsync, which can stop the operation. A finally block
 * then raises OnItemsChangedAsync with the final result, even on early returns. The methods share
 * the partial class's engine, logger, itemPath and placeholder fields.
 */
using System;
using System.Diagnostics;
using System.IO;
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
		/// Hydrates or dehydrates the item if required and returns the counters
		/// (hydrations required, dehydrations required, hydrations, dehydrations).
		/// </summary>
		public async Task<(long, long, long, long)> HydrateOrDehydrateAsync(CancellationToken cancellationToken)
		{
			// Each counter ends at 0 or 1, since only one item is processed, and they are returned
			// in this order.
			long hydrationsRequired = 0;
			long dehydrationsRequired = 0;
			long hydrations = 0;
			long dehydrations = 0;

			PlaceholderFile file = engine.Placeholders.GetFile(itemPath);
			// The query must succeed and report true. Otherwise control falls through to the
			// dehydration check, so hydration takes precedence and the folder check runs only when
			// neither file condition holds.
			if (file.TryHydrationRequired(out bool? hydrationRequired) && hydrationRequired.Value)
			{
				hydrationsRequired++;
				logger.LogDebug(StringTable.DecodedText541(), itemPath);
				// The stopwatch times only the TryHydrate call, and its duration is appended to
				// the success log.
				Stopwatch stopwatch = Stopwatch.StartNew();
				bool hydrated = PlaceholderFile.TryHydrate(file.Path, 0, -1, out WindowsApi.ErrorInfo hydrateError, FileShare.Delete);
				stopwatch.Stop();
				if (hydrated)
				{
					hydrations++;
					logger.LogDebug(string.Concat(StringTable.DecodedText542(), DurationFormatter.Format(stopwatch.Elapsed)), itemPath);
				}
				else if (!cancellationToken.IsCancellationRequested)
				{
					// Failures are not logged once cancellation is requested. A FileLoadException
					// is logged at debug level, and any other error is logged as an error that
					// includes the error info.
					Exception exception = hydrateError.ToException(null);
					if (exception is FileLoadException)
					{
						logger.LogDebug(StringTable.DecodedText543(), itemPath);
					}
					else
					{
						logger.LogError(string.Format(StringTable.DecodedText544(), hydrateError), itemPath);
					}
				}
			}
			else if (file.TryDehydrationRequired(out bool? dehydrationRequired) && dehydrationRequired.Value)
			{
				dehydrationsRequired++;
				// The result starts as Success, and context and the remote ID start as null. This
				// lets the finally block build its event arguments even if GetFile or
				// GetPlaceholder throws first.
				OperationResult result = new OperationResult(OperationStatus.Success, 0, null, null, null);
				WindowsOperationContextBase context = null;
				byte[] remoteStorageItemId = null;
				try
				{
					try
					{
						PlaceholderFile placeholderFile = engine.Placeholders.GetFile(itemPath);
						remoteStorageItemId = GetPlaceholder().RemoteStorageItemId;
						context = new WindowsOperationContextBase(remoteStorageItemId, placeholderFile.Properties);

						// If the before-change handler returns a non-success result, dehydration
						// is skipped. The early return still runs the finally block, which reports
						// that result.
						result = await engine.OnItemsChangingAsync(new ItemsChangeBeforeEventArgs(SyncDirection.Incoming, OperationType.Dehydrate, itemPath, FileSystemItemType.File, new IMetadata[0], logger.ComponentName, remoteStorageItemId, engine, null, context, null, OperationSource.Engine));
						if (!result.IsSuccess)
						{
							return (hydrationsRequired, dehydrationsRequired, hydrations, dehydrations);
						}

						if (PlaceholderFile.TryDehydrate(itemPath, 0, -1, out WindowsApi.ErrorInfo dehydrateError, FileShare.Delete))
						{
							// After a successful dehydration, an error status still set on the
							// item is cleared. A failure to clear it is only logged and still
							// counts as a dehydration.
							if (PlaceholderItem.TryGetErrorStatus(itemPath, out bool errorStatus) & errorStatus)
							{
								if (!PlaceholderItem.SetErrorStatusByPath(itemPath, false, out WindowsApi.ErrorInfo statusError))
								{
									logger.LogError(StringTable.DecodedText150(), itemPath);
								}
							}
							dehydrations++;
						}
						else
						{
							Exception exception = dehydrateError.ToException(null);
							// A FileLoadException from dehydration is reported as Locked rather
							// than as a general exception.
							if (exception is FileLoadException)
							{
								result.SetFailed(OperationStatus.Locked, null);
							}
							else
							{
								result.SetException(exception, null);
							}
						}
					}
					catch (Exception ex)
					{
						// Any exception becomes part of the result, so the after-change event
						// reports it and nothing propagates to the caller.
						result.SetException(ex, null);
					}
				}
				finally
				{
					await engine.OnItemsChangedAsync(new ItemsChangeAfterEventArgs(result, SyncDirection.Incoming, OperationType.Dehydrate, itemPath, FileSystemItemType.File, new IMetadata[0], logger.ComponentName, remoteStorageItemId, engine, null, context, null, OperationSource.Engine));
				}
			}
			else if (engine.Placeholders.GetFolder(itemPath).TryHydrationRequired(out hydrationRequired) && hydrationRequired.Value)
			{
				// A folder that needs hydration is only hydrated. None of the counters change for
				// folders.
				DirectoryHydrator.EnsureHydrated(itemPath);
			}

			return (hydrationsRequired, dehydrationsRequired, hydrations, dehydrations);
		}

		/// <summary>
		/// Unlocks the item in the remote storage.
		/// </summary>
		/// <param name="force">Unlock even if the item has local changes.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		public async Task<OperationResult> UnlockItemAsync(bool force, CancellationToken cancellationToken)
		{
			OperationResult result = new OperationResult(OperationStatus.Success, 0, null, null, null);
			FileSystemItemType? itemType = null;
			WindowsOperationContextBase context = null;
			try
			{
				try
				{
					// This runs before the cancellation check and before the item lock is taken.
					DirectoryHydrator.EnsureHydrated(itemPath);
					// The linked token cancels when either the engine's token source or the
					// caller's token cancels.
					using (CancellationTokenSource linkedSource = CancellationTokenSource.CreateLinkedTokenSource(engine.CancellationTokenSource.Token, cancellationToken))
					{
						CancellationToken token = linkedSource.Token;
						if (token.IsCancellationRequested)
						{
							return result.SetFailed(OperationStatus.Cancelled, null);
						}

						// Lock is used here, while ApplyPlaceholderAsync uses TryLock and reports
						// Locked when the lock is already held.
						using (ItemAccessLock itemLock = engine.ItemLocks.Lock(itemPath))
						{
							if (!engine.Placeholders.TryGetItem(itemPath, out PlaceholderItem placeholderItem))
							{
								return result.SetFailed(OperationStatus.NotFound, null);
							}

							itemType = placeholderItem.GetItemType();
							// The remote storage ID comes from the placeholder field and is null
							// when that field is null.
							context = new WindowsOperationContextBase(placeholder?.RemoteStorageItemId, placeholderItem.Properties);

							// If the filter rejects the unlock, the filter from the context is
							// returned as the result, and nothing is sent to remote storage.
							if (await engine.FilterAsync(SyncDirection.Incoming, OperationType.Unlock, itemPath, itemType.Value, null, context))
							{
								return result.SetFiltered(context.Filter);
							}

							using (QueueSlot slot = engine.OperationTracker.AcquirePrimary(token))
							{
								IFileSystemItem item = await GetItemAsync();
								// Items that do not implement ILock throw here, and the outer
								// catch converts that into the returned result.
								if (!(item is ILock))
								{
									throw new NotImplementedException(StringTable.DecodedText534());
								}

								// Unless force is true, an item with local changes is left locked,
								// and the method returns without raising the before-change event.
								if (!force && ChangeGuard.HasChanges(itemPath, null, null))
								{
									return result.SetFailed(OperationStatus.Success, null);
								}

								result = await engine.OnItemsChangingAsync(new ItemsChangeBeforeEventArgs(SyncDirection.Incoming, OperationType.Unlock, itemPath, itemType, new IMetadata[0], logger.ComponentName, placeholder?.RemoteStorageItemId, engine, null, context, null, OperationSource.Engine));
								if (!result.IsSuccess)
								{
									return result;
								}

								await ((ILock)item).UnlockAsync(context, token);
								// After a successful unlock, incoming pooling for this path is
								// resumed, and the result records one item processed.
								engine.SyncService.IncomingPooling.ResumeItem(itemPath);
								return result.SetSucess(1, null);
							}
						}
					}
				}
				catch (Exception ex)
				{
					return result.SetException(ex, null);
				}
			}
			finally
			{
				await engine.OnItemsChangedAsync(new ItemsChangeAfterEventArgs(result, SyncDirection.Incoming, OperationType.Unlock, itemPath, itemType, new IMetadata[0], logger.ComponentName, placeholder?.RemoteStorageItemId, engine, null, context, null, OperationSource.Engine));
			}
		}

		/// <summary>
		/// Applies the remote changes to the placeholder item.
		/// </summary>
		/// <param name="item">Placeholder item.</param>
		/// <param name="context">Operation context.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		public async Task<OperationResult> ApplyPlaceholderAsync(PlaceholderItem item, IOperationContext context, CancellationToken cancellationToken)
		{
			// The context is checked before the try block, so a null context throws and no
			// after-change event is raised.
			if (context == null)
				throw new ArgumentNullException(StringTable.DecodedText504());

			OperationResult result = new OperationResult(OperationStatus.Success, 0, null, null, null);
			FileSystemItemType itemType = item.GetItemType();
			try
			{
				try
				{
					if (cancellationToken.IsCancellationRequested)
					{
						return result.SetFailed(OperationStatus.Cancelled, null);
					}

					// TryLock does not wait. If another operation holds the item, the update ends
					// at once as Locked.
					using (ItemAccessLock itemLock = engine.ItemLocks.TryLock(itemPath))
					{
						if (!itemLock.IsAcquired)
						{
							return result.SetFailed(OperationStatus.Locked, null);
						}

						if (await engine.FilterAsync(SyncDirection.Incoming, OperationType.Update, itemPath, itemType, null, context))
						{
							return result.SetFiltered(context.Filter);
						}

						(bool succeeded, bool? state, WindowsApi.ErrorInfo error) = await item.GetSyncStateAsync();
						// If the sync state cannot be read, the result is built from the returned
						// error info.
						if (!succeeded)
						{
							result = FailedOperationResult.Create(error, 0, StringTable.DecodedText514(), OperationStatus.Success);
							return result;
						}

						// A true sync state is reported as a Conflict, and the remote changes are
						// not applied.
						if (state.Value)
						{
							return result.SetFailed(OperationStatus.Conflict, null);
						}

						// The actual comparison and update are done by ValidatePlaceholderAsync,
						// whose result is returned unchanged.
						result = await ValidatePlaceholderAsync(item, context, cancellationToken);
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
				// This event is raised for every outcome after the context check, including the
				// cancelled, locked, filtered and failed results.
				await engine.OnItemsChangedAsync(new ItemsChangeAfterEventArgs(result, SyncDirection.Incoming, OperationType.Update, itemPath, itemType, new IMetadata[0], logger.ComponentName, placeholder?.RemoteStorageItemId, engine, null, context, null, OperationSource.Engine));
			}
		}
	}
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App.Sync;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;
using Localization;

namespace App.Storage
{
    /// <summary>
    /// Lock manager.
    /// </summary>
    internal class LockedFileSynchronizer
    {
        readonly EngineWindows engine;

        /// <summary>
        /// Logger.
        /// </summary>
        readonly ILogger logger;
        internal System.Collections.Concurrent.ConcurrentDictionary<string, long> Counts = new ConcurrentDictionary<string, long>();

        internal LockedFileSynchronizer(EngineWindows engine, ILogger logger)
        {
            this.engine = engine;
            this.logger = logger.CreateLogger(StringTable.DecodedText57());
        }

        /// <summary>
        /// Increment lock count for the file or folder.
        /// </summary>
        /// <param name="path">Path to file or folder.</param>
        internal void Increment(string path)
        {
            Counts.AddOrUpdate(path, 1, (key, oldValue) => oldValue + 1);
        }

        /// <summary>
        /// Decrement lock count for the file or folder.
        /// </summary>
        /// <param name="path">Path to file or folder.</param>
        internal void Decrement(string path)
        {
            // Decrementing a path with no entry stores 0 rather than -1, and nothing stops the
            // count from going below zero on extra calls; SyncLockedFilesAsync treats any count of
            // zero or less as unlocked.
            Counts.AddOrUpdate(path, 0, (key, oldValue) => oldValue - 1);
        }

        /// <summary>
        /// Checks if any lock exists for the file.
        /// </summary>
        /// <param name="path">Path to file or folder.</param>
        internal bool IsLocked(string path)
        {
            // TryGetValue writes default(long) into count when the key is missing, so an unknown
            // path reads as 0 here, not -1.
            long count = -1;
            Counts.TryGetValue(path, out count);
            return count > 0;
        }

        /// <summary>
        /// Removes the lock count entry for the file if it is not locked.
        /// </summary>
        /// <param name="path">Path to file or folder.</param>
        internal bool ReleaseIfUnlocked(string path)
        {
            // A missing path also reads as 0, so TryRemove runs and returns false because there is
            // nothing to remove.
            long count = -1;
            Counts.TryGetValue(path, out count);
            // The entry is removed only while it still holds the count read here, so an Increment
            // landing between the check and the removal keeps it.
            if (count <= 0)
            {
                return Counts.TryRemove(new KeyValuePair<string, long>(path, count));
            }

            return false;
        }

        /// <summary>
        /// Processes the files and folders that are no longer locked.
        /// </summary>
        public async Task<OperationResult> SyncAsync(CancellationToken clientFunctionToken)
        {
            OperationResult result = new OperationResult();

            // With automatic locking off, an empty result comes back and no cancellation or engine
            // state check is made.
            if (!engine.AutoLock)
            {
                return result;
            }

            // Linking the tokens lets either an engine shutdown or the caller's token stop the
            // loop.
            using (CancellationTokenSource cancellationTokenSource =
                   CancellationTokenSource.CreateLinkedTokenSource(engine.CancellationTokenSource.Token, clientFunctionToken))
            {
                CancellationToken cancellationToken = cancellationTokenSource.Token;

                if (cancellationToken.IsCancellationRequested)
                {
                    return result.SetFailed(OperationStatus.Cancelled, null);
                }

                // A stopping or stopped engine raises an exception instead of returning a failed
                // result.
                if (engine.State == EngineState.Stopping || engine.State == EngineState.Stopped)
                {
                    throw new Exception(StringTable.DecodedText343());
                }

                logger.LogDebug(StringTable.DecodedText344(), engine.Path, null, null, null, 112, StringTable.DecodedText345(), StringTable.DecodedText363());
                Stopwatch onePagestopWatch = Stopwatch.StartNew();

                result = await SyncLockedFilesAsync(cancellationToken);

                onePagestopWatch.Stop();
                logger.LogDebug(string.Format(StringTable.DecodedText364(), result.Count, result.History.Count, DurationFormatter.Format(onePagestopWatch.Elapsed)), engine.Path, null, null, null, 121, StringTable.DecodedText345(), StringTable.DecodedText363());
            }

            return result;
        }

        private async Task<OperationResult> SyncLockedFilesAsync(CancellationToken cancellationToken)
        {
            OperationResult result = new OperationResult();

            // Lazy filter over the live dictionary: ConcurrentDictionary enumeration does not
            // throw on concurrent changes, so entries added or incremented during the loop may or
            // may not be seen, and a value read here can be stale by the time it is processed.
            IEnumerable<KeyValuePair<string, long>> list = Counts.Where(pair => pair.Value <= 0);
            using (IEnumerator<KeyValuePair<string, long>> enumerator = list.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<string, long> pair = enumerator.Current;

                    // Cancellation is checked before each item, so results already gathered are
                    // returned with the Cancelled status.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return result.SetFailed(OperationStatus.Cancelled, null);
                    }

                    string path = pair.Key;
                    // Items whose access lock is held elsewhere are skipped without any result and
                    // stay in Counts, so a later call picks them up again.
                    using (ItemAccessLock itemLock = engine.ItemLocks.TryLock(path))
                    {
                        if (itemLock.IsAcquired)
                        {
                            ClientNotificationHandler remote = new ClientNotificationHandler(path, engine, logger);
                            PlaceholderFile file = engine.Placeholders.GetFile(path);
                            if (!file.TryGetRemoteIdInternal(out byte[] data, out WindowsApi.ErrorInfo error))
                            {
                                Exception ex = error.ToException(null);
                                // A file or folder that no longer exists is only dropped from
                                // Counts when its count is still zero or less; any other read
                                // failure is logged and the entry is kept for the next call.
                                if (ex is FileNotFoundException || ex is DirectoryNotFoundException)
                                {
                                    logger.LogDebug(StringTable.DecodedText365(), path, null, null, null, 154, StringTable.DecodedText366(), StringTable.DecodedText363());
                                    ReleaseIfUnlocked(path);
                                }
                                else
                                {
                                    logger.LogError(StringTable.DecodedText306(), path, null, ex, null, null, 159, StringTable.DecodedText366(), StringTable.DecodedText363());
                                }
                                continue;
                            }

                            IOperationContext context = new WindowsOperationContextBase(data, file.Properties);

                            OperationResult oneItemResult = await remote.AutoUnlockAsync(FileSystemItemType.File, context, cancellationToken);

                            // The result returned from AutoUnlockAsync is merged here, whether it
                            // succeeded or failed.
                            result.AddResult(oneItemResult);
                            // Count is added separately, on top of whatever AddResult merges in.
                            result.Count += oneItemResult.Count;
                        }
                    }
                }
            }

            return result;
        }
    }
}

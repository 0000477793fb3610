using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App.Storage;
using GalsaZa.FileSystem.Synchronization;

namespace GalsaZa.FileSystem.Windows
{
    /// <summary>How the sync service brings remote changes in.</summary>
    public enum IncomingSyncMode
    {
        /// <summary>The application announces changes (server notifications).</summary>
        Auto,
        /// <summary>The sync service asks the remote storage for changes on its interval.</summary>
        Pooling,
    }

    /// <summary>
    /// Brings remote changes in by asking the remote storage for the changes since the saved sync
    /// token, and keeps local items that are being changed out of the way of incoming changes.
    /// </summary>
    public class IncomingPoolingSync
    {
        private readonly EngineWindows engine;
        private readonly ILogger logger;

        /// <summary>Paths whose incoming changes wait until the local operation ends.</summary>
        private readonly ConcurrentDictionary<string, bool> pausedItems = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The last incoming change of each paused path, kept for the first run after the path is resumed.</summary>
        private readonly ConcurrentDictionary<string, ChangedItem> heldChanges = new ConcurrentDictionary<string, ChangedItem>(StringComparer.OrdinalIgnoreCase);

        internal IncomingPoolingSync(EngineWindows engine, int maxConcurrentRequests, ILogger logger)
        {
            this.engine = engine;
            this.logger = logger;
        }

        /// <summary>Applies the changes of the remote storage since the saved sync token.</summary>
        public async Task<OperationResult> ProcessAsync(CancellationToken cancellationToken)
        {
            ServerNotificationHandler handler = (ServerNotificationHandler)engine.ServerNotifications(engine.Path, logger);
            return await handler.ProcessChangesAsync(cancellationToken);
        }

        /// <summary>Holds incoming changes of an item while a local operation (a lock) is on it.</summary>
        internal void PauseItem(string path) => pausedItems[path] = true;

        /// <summary>Lets incoming changes of an item through again.</summary>
        internal void ResumeItem(string path) => pausedItems.TryRemove(path, out _);

        /// <summary>Keeps the change of a paused item instead of applying it; false when the item is not paused.</summary>
        internal bool TryHold(string path, ChangedItem change)
        {
            if (path == null || !pausedItems.ContainsKey(path))
            {
                return false;
            }
            heldChanges[path] = change;
            return true;
        }

        /// <summary>Takes the held changes of the items resumed since, one at a time, and none once cancelled.</summary>
        internal IEnumerable<ChangedItem> TakeResumedChanges(CancellationToken cancellationToken)
        {
            foreach (string path in heldChanges.Keys)
            {
                if (!cancellationToken.IsCancellationRequested && !pausedItems.ContainsKey(path) && heldChanges.TryRemove(path, out ChangedItem change))
                {
                    yield return change;
                }
            }
        }

        /// <summary>
        /// Deletes the local placeholders of a listed folder that the remote storage no longer
        /// lists. Items that are not placeholders (new local items) are kept.
        /// </summary>
        internal static async Task<OperationResult> SetDeleteFilter(IEnumerable<string> localPaths, IEnumerable<IMetadata> remoteChildren, EngineWindows engine, ILogger logger, CancellationToken cancellationToken)
        {
            OperationResult result = new OperationResult(OperationStatus.Success);
            HashSet<string> remoteNames = new HashSet<string>(remoteChildren.Select(child => child.Name), StringComparer.OrdinalIgnoreCase);
            foreach (string localPath in localPaths.ToList())
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return result.SetFailed(OperationStatus.Cancelled);
                }
                if (remoteNames.Contains(Path.GetFileName(localPath)) || !PlaceholderItem.IsPlaceholder(localPath))
                {
                    continue;
                }
                result.AddResult(await engine.ServerNotifications(localPath, logger).DeleteAsync());
            }
            return result;
        }
    }
}

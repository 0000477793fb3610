using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App.Storage;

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

        /// <summary>Whether incoming changes of an item are held.</summary>
        internal bool IsPaused(string path) => pausedItems.ContainsKey(path);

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

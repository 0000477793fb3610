using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;

using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;
using System.Runtime.InteropServices;
using App.Sync;


namespace App.Storage
{

    /// <summary>
    /// Watches file system operations.
    /// </summary>
    internal class FolderWatcher : IDisposable
    {
        readonly EngineWindows engine;

        readonly ILogger logger;

        /// <summary>
        /// Watches virtual and physical file system changes and forwards them to 
        /// <see cref="EngineWindows"/> for processing.
        /// </summary>
        /// <param name="localPath">File system path to watch.</param>
        /// <param name="engine">Engine instance.</param>
        /// <param name="logger">Logger instance.</param>
        internal FolderWatcher(String localPath, EngineWindows engine, ILogger logger)
        {
            this.engine = engine ?? throw new ArgumentNullException(nameof(engine));
            this.logger = (logger ?? throw new ArgumentNullException(nameof(logger))).CreateLogger($"{this.GetType().Name}");

            watcher.IncludeSubdirectories = true;
            watcher.Path = localPath;
            // Only name, directory-name and attribute changes raise events; content writes that
            // touch only size or last-write time do not reach OnChanged.
            watcher.NotifyFilter = NotifyFilters.DirectoryName | NotifyFilters.FileName | NotifyFilters.Attributes; // Add other if needed
            watcher.Error += OnError;
            watcher.Created += OnCreated;
            watcher.Changed += OnChanged;
            watcher.Deleted += OnDeleted;
            watcher.Renamed += OnRenamed;
        }

        /// <summary>
        /// Starts monitoring file system operations.
        /// </summary>
        /// <param name="cancellationToken">Used to abort the operation.</param>
        public async Task StartAsync(CancellationToken cancellationToken)
        {
            this.cancellationToken = cancellationToken;

            // Events start flowing only after this, so the cancellation token is stored first and
            // handlers never see the default token once watching begins.
            watcher.EnableRaisingEvents = true;
            logger.LogDebug(Resources.Strings.WatcherStarted, watcher.Path);
        }

        /// <summary>
        /// Stops watching file system changes.
        /// </summary>
        public async Task StopAsync()
        {
            // Turning off raising events stops new notifications but does not cancel handlers that
            // are already running.
            watcher.EnableRaisingEvents = false;
            logger.LogDebug(Resources.Strings.WatcherStopped, watcher.Path);
        }

        private readonly FileSystemWatcherQueued watcher = new FileSystemWatcherQueued();
        private CancellationToken cancellationToken = new CancellationToken();

        /// <summary>
        /// Simulates event occured.
        /// </summary>
        /// <param name="changeType">CHnage operation type.</param>
        /// <param name="path">File or folder full name.</param>
        public void RaiseQueuedChange(WatcherChangeTypes changeType, string path)
        {
            //use watcher to raise events from Created, Changed, Removed, Renamed and act like they happen.
            watcher.FileWatcherEventHandler(changeType, watcher, new FileSystemEventArgs(changeType, Directory.GetParent(path).FullName, Path.GetFileName(path)));
        }

        /// <summary>
        /// Async void handlers let exceptions escape to the thread pool, so ProcessChangeAsync
        /// catches everything itself.
        /// </summary>
        private async void OnCreated(object sender, FileSystemEventArgs args)
        {
            await ProcessChangeAsync(args.ChangeType, args.FullPath);
        }

        private async void OnChanged(object sender, FileSystemEventArgs args)
        {
            await ProcessChangeAsync(args.ChangeType, args.FullPath);

            // Space usage is refreshed even when the item is a placeholder or processing failed;
            // its errors are logged separately so one failure does not hide the other.
            try
            {
                await new ClientNotificationHandler(args.FullPath, engine, logger).HydrateOrDehydrateAsync(cancellationToken);
            }
            catch (Exception e)
            {
                logger.LogError($".", args.FullPath, null, e);
            }
        }

        private async void OnRenamed(object sender, RenamedEventArgs args)
        {
            await ProcessChangeAsync(args.ChangeType, args.OldFullPath, args.FullPath);
        }

        /// <summary>
        /// Deletions are only logged here and are never passed to ProcessChangeAsync, so the Delete
        /// mapping below is not reached from watcher events.
        /// </summary>
        private async void OnDeleted(object sender, FileSystemEventArgs args)
        {
            logger.LogDebug($"{args.ChangeType}", $"{args.FullPath}");
        }

        private async Task ProcessChangeAsync(WatcherChangeTypes wct, string path, string oldPath = null)
        {
            logger.LogDebug(String.Format(Resources.Strings.Event, wct), path, oldPath);

            //dont work with events from cancelled operations
            if (cancellationToken.IsCancellationRequested)
                return;

            // For a rename the old path is checked, because the item is looked up under the name
            // it had before the rename.
            string item = oldPath ?? path;
            try
            {
                // Only items that are not yet placeholders are sent to the engine; when the lookup
                // fails, nothing is sent.
                if (PlaceholderItem.TryGetIsPlaceholderByPath(item, out bool? isPlaceholder, out WindowsApi.ErrorInfo _)
                    && !isPlaceholder.Value)
                {
                    OperationType ot = OperationType.Update;
                    switch (wct)
                    {
                        case WatcherChangeTypes.Created:
                            ot = OperationType.Create;
                            break;
                        case WatcherChangeTypes.Changed:
                            ot = OperationType.Update;
                            break;
                        case WatcherChangeTypes.Renamed:
                            ot = OperationType.Rename;
                            break;
                        case WatcherChangeTypes.Deleted:
                            ot = OperationType.Delete;
                            break;
                        // Combined flag values fall through and keep the Update default.
                        default: //WatcherChangeTypes.Created | WatcherChangeTypes.Deleted
                            break;
                    }

                    // A destination is passed only for renames, where path holds the new name and
                    // item the old one.
                    string destPath = (wct == WatcherChangeTypes.Renamed) ? path : null;

                    await engine.GetClientNotificationHandler(item, logger).RunOperationAsync(ot, destPath, cancellationToken);
                }
            }
            catch (Exception e)
            {
                //do not halt because of any errors, just report in log
                logger.LogError(String.Format(Resources.Strings.EventHandlerError, wct), path, oldPath, e);
            }
        }

        void OnError(object sender, ErrorEventArgs e)
            => logger.LogError(null, null, null, e.GetException());

        #region IDisposable Members

        /// <summary>
        /// Releases managed and unmanaged resources.
        /// </summary>
        public void Dispose()
            => Dispose(true);

        bool disposed = false;

        /// <summary>
        /// Releases managed and unmanaged resources.
        /// </summary>
        /// <param name="disposing">True if called from Dispose method, false if called from finalizer.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls are ignored after the first.
            if (!disposed)
            {
                if (disposing)
                {
                    watcher.Dispose();
                    logger.LogDebug(Resources.Strings.WatcherAborted, null);
                }
                disposed = true;
            }
        }

        #endregion

    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using App.Interop;
using App.Reflection;
using App.Storage;
using App.Sync;
using FileSystemCache;
using WindowsApi;

namespace GalsaZa.FileSystem.Windows
{
    /// <summary>
    /// The Windows file system engine: keeps a folder of placeholders in sync with a remote storage.
    /// An application derives from it and returns its <see cref="IFile"/>/<see cref="IFolder"/> items.
    /// </summary>
    public abstract partial class EngineWindows : Engine, IFileSystemFilter
    {
        /// <summary>Cancels the work of this engine when it stops.</summary>
        public CancellationTokenSource CancellationTokenSource { get; protected set; } = new CancellationTokenSource();

        /// <summary>Placeholders of this engine's folder.</summary>
        public Placeholders Placeholders { get; }

        /// <summary>The store of remote item data kept beside the placeholders.</summary>
        internal EntryCache FileSystemAccessor { get; }

        /// <summary>Per-path locks that keep two operations off one item.</summary>
        internal ItemAccessLocks ItemLocks { get; } = new ItemAccessLocks();

        /// <summary>Limits how many operations run at once.</summary>
        internal ConcurrencyLimiter OperationTracker { get; }

        /// <summary>Watches the local folder for changes.</summary>
        internal FolderWatcher FileWatcher { get; set; }

        /// <summary>The synchronization service of this engine.</summary>
        public SyncService SyncService { get; protected set; }

        /// <summary>Maximum number of content transfers running at once.</summary>
        public int MaxTransferConcurrentRequests { get; set; } = 6;

        /// <summary>Maximum number of other operations running at once.</summary>
        public int MaxOperationsConcurrentRequests { get; set; } = 6;

        /// <summary>Locks a file in the remote storage when it is opened for editing.</summary>
        public bool AutoLock { get; set; }

        /// <summary>Filters run by <see cref="FilterAsync"/>, in order; the first that skips an operation ends the run.</summary>
        public List<IFileSystemFilter> Filters { get; } = new List<IFileSystemFilter>();

        /// <summary>Remote storage id of the root folder, written to the root once it is a sync root.</summary>
        private byte[] remoteStorageRootItemId;

        /// <summary>Connection of the sync root to the operating system's callbacks.</summary>
        private long connectionKey;

        /// <summary>Hosts the RPC service shell extensions log into, on the channel of the sync root.</summary>
        private ShellExtensionHost shellExtensionHost;

        /// <summary>Raised before an operation; a handler can refuse it through the result.</summary>
        public event EventHandler<ItemsChangeBeforeEventArgs> ItemsChanging;

        /// <summary>Raised while an operation progresses.</summary>
        public event EventHandler<ItemsChangeProgressEventArgs> ItemsProgress;

        /// <summary>Raised after an operation.</summary>
        public event EventHandler<ItemsChangeAfterEventArgs> ItemsChanged;

        /// <summary>Initializes the engine on a folder.</summary>
        /// <param name="license">License.</param>
        /// <param name="licenseDomain">License domain.</param>
        /// <param name="userFileSystemRootPath">The folder this engine keeps in sync.</param>
        protected EngineWindows(string license, string licenseDomain, string userFileSystemRootPath)
            : base(license, licenseDomain, userFileSystemRootPath)
        {
            FileSystemAccessor = new EntryCache(userFileSystemRootPath, true, MaxOperationsConcurrentRequests, Logger);
            Placeholders = new Placeholders(this, FileSystemAccessor, userFileSystemRootPath);
            OperationTracker = new ConcurrencyLimiter(MaxTransferConcurrentRequests, MaxOperationsConcurrentRequests);
        }

        /// <summary>
        /// Checks the settings and the licence (<see cref="Engine.ValidateSettingsAsync"/>), then
        /// starts the engine. A refused check throws and leaves the engine stopped.
        /// </summary>
        public override async Task StartAsync(bool processChanges = true, CancellationToken cancellationToken = default)
        {
            await ValidateSettingsAsync();
            await StartEngineAsync(processChanges, cancellationToken);
        }

        /// <summary>
        /// Starts the engine: registers and connects its folder as a sync root, starts the RPC host
        /// of shell extensions on the sync root's channel, then the store, the folder watcher and,
        /// when <paramref name="processChanges"/> is set, the sync service. A failed start stops
        /// what was started and leaves the engine stopped.
        /// </summary>
        internal async Task StartEngineAsync(bool processChanges = true, CancellationToken cancellationToken = default)
        {
            State = EngineState.Starting;
            try
            {
                if (CancellationTokenSource.IsCancellationRequested)
                {
                    CancellationTokenSource = new CancellationTokenSource();
                }
                CldApi.CfRegisterSyncRoot(Path).ThrowIfFailed(Path);
                if (remoteStorageRootItemId != null)
                {
                    Placeholders.GetRootItem().SetRemoteStorageItemId(remoteStorageRootItemId);
                }
                CldApi.CfConnectSyncRoot(Path, GetCallbacks(), out connectionKey).ThrowIfFailed(Path);
                shellExtensionHost = new ShellExtensionHost(RpcChannel.GetChannelName(Path), this, Logger);
                shellExtensionHost.Start();
                await FileSystemAccessor.StartAsync(CancellationTokenSource.Token);
                FileWatcher = new FolderWatcher(Path, this, Logger);
                await FileWatcher.StartAsync(CancellationTokenSource.Token);
                SyncService = new SyncService(Path, this, Environment.ProcessId, Logger);
                if (processChanges)
                {
                    await SyncService.StartAsync(cancellationToken);
                }
                State = EngineState.Running;
            }
            catch
            {
                await StopPartsAsync();
                State = EngineState.Stopped;
                throw;
            }
        }

        /// <summary>
        /// Stops the sync service, the folder watcher, the store (its token is cancelled) and the
        /// RPC host, and disconnects the sync root.
        /// </summary>
        public override async Task StopAsync()
        {
            // Stopping a stopped engine is refused by the state's own rule.
            State = State == EngineState.Stopped ? EngineState.Stopped : EngineState.Stopping;
            await StopPartsAsync();
            State = EngineState.Stopped;
        }

        private async Task StopPartsAsync()
        {
            CancellationTokenSource.Cancel();
            if (SyncService != null) await SyncService.StopAsync();
            if (FileWatcher != null)
            {
                await FileWatcher.StopAsync();
                FileWatcher.Dispose();
                FileWatcher = null;
            }
            shellExtensionHost?.Stop();
            CldApi.CfDisconnectSyncRoot(connectionKey);
        }

        /// <summary>
        /// Sets the remote storage id of the root folder. Before the start it is kept and written
        /// when the folder becomes a sync root.
        /// </summary>
        public override void SetRemoteStorageRootItemId(byte[] remoteStorageRootItemId)
        {
            this.remoteStorageRootItemId = remoteStorageRootItemId;
            if (PlaceholderItem.IsPlaceholder(Path))
            {
                Placeholders.GetRootItem().SetRemoteStorageItemId(remoteStorageRootItemId);
            }
        }

        /// <summary>Runs the <see cref="Filters"/>; true when one of them skips the operation.</summary>
        public override async Task<bool> FilterAsync(SyncDirection direction, OperationType operationType, string userFileSystemPath, FileSystemItemType itemType, string userFileSystemNewPath, IOperationContext operationContext)
        {
            foreach (IFileSystemFilter filter in Filters)
            {
                if (await filter.FilterAsync(direction, operationType, userFileSystemPath, itemType, userFileSystemNewPath, operationContext))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Applies remote changes to the item at a path (the engine's folder when none is given).</summary>
        public override IServerNotifications ServerNotifications(string userFileSystemPath = null, ILogger logger = null)
        {
            userFileSystemPath ??= Path;
            return new ServerNotificationHandler(OperationSource.Engine, userFileSystemPath, this, Directory.Exists(userFileSystemPath), logger ?? Logger);
        }

        /// <summary>Applies remote changes to the item with a remote storage id.</summary>
        public override IServerNotifications ServerNotifications(byte[] remoteStorageItemId, ILogger logger = null)
        {
            return new ServerNotificationHandler(remoteStorageItemId, this, false, logger ?? Logger);
        }

        /// <summary>The handler of local changes of one item.</summary>
        internal ClientNotificationHandler GetClientNotificationHandler(string userFileSystemPath, ILogger logger)
        {
            return new ClientNotificationHandler(userFileSystemPath, this, logger);
        }

        /// <summary>Whether a path is inside this engine's folder.</summary>
        public bool IsThisDrivePath(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;
            string root = System.IO.Path.GetFullPath(Path).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            string full = System.IO.Path.GetFullPath(path).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Whether a path is this engine's folder itself.</summary>
        public bool IsRootPath(string path)
        {
            return string.Equals(
                System.IO.Path.GetFullPath(Path).TrimEnd(System.IO.Path.DirectorySeparatorChar),
                System.IO.Path.GetFullPath(path).TrimEnd(System.IO.Path.DirectorySeparatorChar),
                StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Raises <see cref="ItemsChanging"/>; the result refuses the operation when it is not a success.</summary>
        internal virtual async Task<OperationResult> OnItemsChangingAsync(ItemsChangeBeforeEventArgs e)
        {
            ItemsChanging?.Invoke(this, e);
            return e.Result;
        }

        /// <summary>Raises <see cref="ItemsProgress"/>.</summary>
        internal virtual async Task<OperationResult> OnItemsProgressAsync(ItemsChangeProgressEventArgs e)
        {
            ItemsProgress?.Invoke(this, e);
            return e.Result;
        }

        /// <summary>Raises <see cref="ItemsChanged"/>.</summary>
        internal virtual async Task OnItemsChangedAsync(ItemsChangeAfterEventArgs e)
        {
            ItemsChanged?.Invoke(this, e);
        }
    }
}

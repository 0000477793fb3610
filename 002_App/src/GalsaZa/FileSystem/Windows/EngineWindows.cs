using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using App.Storage;
using App.Sync;
using FileSystemCache;

namespace GalsaZa.FileSystem.Windows
{
    /// <summary>
    /// The Windows file system engine: keeps a folder of placeholders in sync with a remote storage.
    /// An application derives from it and returns its <see cref="IFile"/>/<see cref="IFolder"/> items.
    /// </summary>
    public abstract class EngineWindows : Engine, IFileSystemFilter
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

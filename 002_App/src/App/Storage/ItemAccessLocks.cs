using System;
using System.Collections.Concurrent;
using System.Threading;

namespace App.Storage
{
    /// <summary>Per-path locks that keep two operations off one item.</summary>
    internal class ItemAccessLocks
    {
        private readonly ConcurrentDictionary<string, SemaphoreSlim> locks = new ConcurrentDictionary<string, SemaphoreSlim>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Takes the lock of a path without waiting; the result tells whether it was taken.</summary>
        public ItemAccessLock TryLock(string path)
        {
            ItemAccessLock itemLock = new ItemAccessLock(locks.GetOrAdd(path, _ => new SemaphoreSlim(1, 1)));
            itemLock.TryEnter();
            return itemLock;
        }

        /// <summary>Takes the lock of a path, waiting until it is free.</summary>
        public ItemAccessLock Lock(string path)
        {
            ItemAccessLock itemLock = new ItemAccessLock(locks.GetOrAdd(path, _ => new SemaphoreSlim(1, 1)));
            itemLock.Enter();
            return itemLock;
        }
    }

    /// <summary>A held (or refused) per-path lock; disposing releases it.</summary>
    internal sealed class ItemAccessLock : FileSystemCache.FolderLock<string>
    {
        internal ItemAccessLock(SemaphoreSlim gate) : base(gate)
        {
        }

        /// <summary>Whether the lock was taken.</summary>
        public bool IsAcquired => IsEntered;
    }

    /// <summary>
    /// A file system watcher whose events can also be raised by the engine itself, as if the change
    /// had happened.
    /// </summary>
    internal class FileSystemWatcherQueued : System.IO.FileSystemWatcher
    {
        /// <summary>Raises the event of a change.</summary>
        public void FileWatcherEventHandler(System.IO.WatcherChangeTypes changeType, object sender, System.IO.FileSystemEventArgs e)
        {
            switch (changeType)
            {
                case System.IO.WatcherChangeTypes.Created:
                    OnCreated(e);
                    break;
                case System.IO.WatcherChangeTypes.Deleted:
                    OnDeleted(e);
                    break;
                case System.IO.WatcherChangeTypes.Renamed when e is System.IO.RenamedEventArgs renamed:
                    OnRenamed(renamed);
                    break;
                default:
                    OnChanged(e);
                    break;
            }
        }
    }
}

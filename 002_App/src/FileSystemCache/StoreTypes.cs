using System;
using System.Collections.Concurrent;
using System.Threading;
using GalsaZa.FileSystem;

namespace FileSystemCache
{
    /// <summary>Base of the handler of an item's local changes.</summary>
    internal abstract class ClientNotificationBase
    {
    }

    /// <summary>Folder content waiting in the store's write queue.</summary>
    internal class WriteRequest
    {
        public string FolderPath { get; set; }
        public ulong FolderId { get; set; }
        public byte[] FolderData { get; set; }
        public IMetadata[] Items { get; set; }
        public byte[][] ItemsData { get; set; }
    }

    /// <summary>A lock on one key; disposing it releases the lock if it was entered.</summary>
    internal class FolderLock<T> : IDisposable
    {
        private readonly SemaphoreSlim gate;
        private bool entered;

        internal FolderLock(SemaphoreSlim gate) => this.gate = gate;

        /// <summary>Whether the lock is held.</summary>
        public bool IsEntered => entered;

        /// <summary>Enters the lock without waiting; false when another holder has it.</summary>
        public bool TryEnter()
        {
            entered = entered || gate.Wait(0);
            return entered;
        }

        /// <summary>Enters the lock, waiting until it is free.</summary>
        public void Enter()
        {
            if (!entered) gate.Wait();
            entered = true;
        }

        public void Dispose()
        {
            if (entered)
            {
                entered = false;
                gate.Release();
            }
        }

        internal SemaphoreSlim Gate => gate;
    }

    /// <summary>Hands out the lock of a key from a dictionary of locks.</summary>
    internal static class DictionaryHelper
    {
        public static FolderLock<T> GetLock<T>(ConcurrentDictionary<T, FolderLock<T>> locks, T key)
        {
            FolderLock<T> shared = locks.GetOrAdd(key, _ => new FolderLock<T>(new SemaphoreSlim(1, 1)));
            return new FolderLock<T>(shared.Gate);
        }
    }
}

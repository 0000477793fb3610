/*
 * Limits how many operations run at once in two independent pools, each a bounded
 * BlockingCollection used as a counting semaphore. Acquiring adds an item, blocking while the pool
 * is full, and returns a QueueSlot whose Dispose removes one item and frees room for the next
 * waiter. Each slot must be disposed to release its place.
 */
using Grpc.Core;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading;

namespace App.Storage
{
    /// <summary>
    ///Operations Collection
    /// </summary>
    internal class ConcurrencyLimiter
    {
        BlockingCollection<int> primary = null;
        BlockingCollection<int> secondary = null;
        /// <summary>
        /// Setting a capacity replaces the collection, so slots issued earlier still release into
        /// the old one.
        /// </summary>
        public int PrimaryCapacity { get => primary.BoundedCapacity; set => primary = new BlockingCollection<int>(value); }

        public int SecondaryCapacity { get => secondary.BoundedCapacity; set => secondary = new BlockingCollection<int>(value); }

        /// <summary>
        ///Operations Collection Constructor
        /// </summary>
        public ConcurrencyLimiter(int primaryCapacity, int secondaryCapacity)
        {
            primary = new BlockingCollection<int>(primaryCapacity);
            secondary = new BlockingCollection<int>(secondaryCapacity);
        }

        
        public QueueSlot AcquirePrimary(CancellationToken cancellationToken) => Acquire(primary, cancellationToken);

        public QueueSlot AcquireSecondary(CancellationToken cancellationToken) => Acquire(secondary, cancellationToken);

        private QueueSlot Acquire(BlockingCollection<int> collection, CancellationToken cancellationToken)
        {
            try
            {
                // The added value is never read; only the item count matters. Waiting is unbounded
                // until room appears or the token is cancelled, which throws and leads to a null
                // result that callers must check.
                if (collection.TryAdd(collection.Count + 1, Timeout.Infinite, cancellationToken))
                    return new QueueSlot(collection);

            }catch(OperationCanceledException){}
            return null;
        }
       

        

    }
    /// <summary>
    /// Virtual Engine OperationCollection Guard
    /// </summary>
    internal class QueueSlot : IDisposable
    {
        BlockingCollection<int> collection;
        /// <summary>
        /// Collection Guard Constructor
        /// </summary>
        /// <param name="bc">Operations Collection</param>

        public QueueSlot(BlockingCollection<int> bc)
        {
            this.collection = bc;
        }
        /// <summary>
        ///Destructpr and allow next operation
        /// </summary>
        public void Dispose()
        {
            // Removes whichever item comes first, which is enough because items carry no meaning.
            collection.TryTake(out _);
        }
    }
    /// <summary>
    ///Operation with a byte count
    /// </summary>

    internal class TransferOperation : Operation
    {
        public long ByteCount { get; set; }


    }
}

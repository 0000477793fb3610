using System;

namespace GalsaZa.FileSystem.Windows
{
    /// <summary>Who started an operation.</summary>
    public enum OperationSource
    {
        /// <summary>The engine itself.</summary>
        Engine = 0,
        /// <summary>The shell (Explorer).</summary>
        Shell = 1,
        /// <summary>The operating system's callbacks.</summary>
        Platform = 2,
        /// <summary>The application (client) code.</summary>
        Client = 3,
        /// <summary>Changes coming in from the remote storage through Explorer.</summary>
        ExplorerIncomingChanges = 4,
    }

    /// <summary>Describes an operation on items of the engine's folder.</summary>
    public class ItemsChangeEventArgs : EventArgs
    {
        /// <summary>Direction of the operation.</summary>
        public SyncDirection Direction { get; }
        /// <summary>The operation.</summary>
        public OperationType OperationType { get; }
        /// <summary>Path of the item, or of the parent folder for child operations.</summary>
        public string Path { get; }
        /// <summary>Type of the item.</summary>
        public FileSystemItemType? ItemType { get; }
        /// <summary>Items the operation is about.</summary>
        public IMetadata[] Items { get; }
        /// <summary>Name of the component that raised the event.</summary>
        public string ComponentName { get; }
        /// <summary>Remote storage id of the item.</summary>
        public byte[] RemoteStorageItemId { get; }
        /// <summary>The engine.</summary>
        public EngineWindows Engine { get; }
        /// <summary>Target path of a move.</summary>
        public string NewPath { get; }
        /// <summary>Operation context.</summary>
        public IOperationContext OperationContext { get; }
        /// <summary>Result context of the operation, if any.</summary>
        public object ResultContext { get; }
        /// <summary>Who started the operation.</summary>
        public OperationSource Source { get; }
        /// <summary>The parent folder of the items.</summary>
        public ChangeEventItem Parent { get; set; }
        /// <summary>Result of the operation; a handler of the before event refuses the operation by failing it.</summary>
        public OperationResult Result { get; set; }

        /// <summary>Initializes the event arguments.</summary>
        public ItemsChangeEventArgs(SyncDirection direction, OperationType operationType, string path, FileSystemItemType? itemType, IMetadata[] items, string componentName, byte[] remoteStorageItemId, EngineWindows engine, string newPath, IOperationContext operationContext, object resultContext = null, OperationSource source = OperationSource.Engine, OperationResult result = null)
        {
            Direction = direction;
            OperationType = operationType;
            Path = path;
            ItemType = itemType;
            Items = items;
            ComponentName = componentName;
            RemoteStorageItemId = remoteStorageItemId;
            Engine = engine;
            NewPath = newPath;
            OperationContext = operationContext;
            ResultContext = resultContext;
            Source = source;
            Result = result ?? new OperationResult(OperationStatus.Success);
        }
    }

    /// <summary>Raised before an operation.</summary>
    public class ItemsChangeBeforeEventArgs : ItemsChangeEventArgs
    {
        /// <summary>Initializes the event arguments.</summary>
        public ItemsChangeBeforeEventArgs(SyncDirection direction, OperationType operationType, string path, FileSystemItemType? itemType, IMetadata[] items, string componentName, byte[] remoteStorageItemId, EngineWindows engine, string newPath, IOperationContext operationContext, object resultContext, OperationSource source)
            : base(direction, operationType, path, itemType, items, componentName, remoteStorageItemId, engine, newPath, operationContext, resultContext, source)
        {
        }

        /// <summary>Initializes the event arguments of a queued operation.</summary>
        protected ItemsChangeBeforeEventArgs(SyncDirection direction, OperationType operationType, string path, FileSystemItemType? itemType, IMetadata[] items, string componentName, byte[] remoteStorageItemId, EngineWindows engine, string newPath, IOperationContext operationContext)
            : base(direction, operationType, path, itemType, items, componentName, remoteStorageItemId, engine, newPath, operationContext)
        {
        }
    }

    /// <summary>Raised before an operation that the outgoing sync found is queued.</summary>
    public class ItemsChangeQueueEventArgs : ItemsChangeBeforeEventArgs
    {
        /// <summary>Initializes the event arguments.</summary>
        public ItemsChangeQueueEventArgs(SyncDirection direction, OperationType operationType, string path, FileSystemItemType? itemType, IMetadata[] items, string componentName, byte[] remoteStorageItemId, EngineWindows engine, string newPath, IOperationContext operationContext)
            : base(direction, operationType, path, itemType, items, componentName, remoteStorageItemId, engine, newPath, operationContext)
        {
        }
    }

    /// <summary>Raised while an operation progresses.</summary>
    public class ItemsChangeProgressEventArgs : ItemsChangeEventArgs
    {
        /// <summary>Items done so far.</summary>
        public long Position { get; set; }
        /// <summary>Items in total.</summary>
        public long Length { get; set; }

        /// <summary>Initializes the event arguments.</summary>
        public ItemsChangeProgressEventArgs(SyncDirection direction, OperationType operationType, string path, FileSystemItemType? itemType, IMetadata[] items, string componentName, byte[] remoteStorageItemId, EngineWindows engine, string newPath, IOperationContext operationContext, object resultContext, OperationSource source, OperationResult result = null)
            : base(direction, operationType, path, itemType, items, componentName, remoteStorageItemId, engine, newPath, operationContext, resultContext, source, result)
        {
        }
    }

    /// <summary>Raised after an operation, with its result.</summary>
    public class ItemsChangeAfterEventArgs : ItemsChangeEventArgs
    {
        /// <summary>Initializes the event arguments.</summary>
        public ItemsChangeAfterEventArgs(OperationResult result, SyncDirection direction, OperationType operationType, string path, FileSystemItemType? itemType, IMetadata[] items, string componentName, byte[] remoteStorageItemId, EngineWindows engine, string newPath, IOperationContext operationContext, object resultContext, OperationSource source)
            : base(direction, operationType, path, itemType, items, componentName, remoteStorageItemId, engine, newPath, operationContext, resultContext, source, result)
        {
        }
    }
}

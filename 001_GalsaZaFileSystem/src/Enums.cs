using System;

namespace GalsaZa.FileSystem
{
    /// <summary>
    /// State of the <see cref="Engine"/>.
    /// </summary>
    public enum EngineState
    {
        /// <summary>The engine is stopped.</summary>
        Stopped,

        /// <summary>The engine is starting.</summary>
        Starting,

        /// <summary>The engine is running.</summary>
        Running,

        /// <summary>The engine is stopping.</summary>
        Stopping,

        /// <summary>The engine is reconnecting to the remote storage.</summary>
        IsReconnecting,

        /// <summary>The engine is disconnected from the remote storage.</summary>
        IsDisconnected
    }

    /// <summary>
    /// The type of a file system item.
    /// </summary>
    public enum FileSystemItemType
    {
        /// <summary>File.</summary>
        File,

        /// <summary>Folder.</summary>
        Folder
    }

    /// <summary>
    /// Direction of a synchronization operation.
    /// </summary>
    public enum SyncDirection
    {
        /// <summary>From the user file system to the remote storage.</summary>
        Outgoing = 0,

        /// <summary>From the remote storage to the user file system.</summary>
        Incoming = 1,

        /// <summary>Same as <see cref="Outgoing"/>.</summary>
        Upload = Outgoing,

        /// <summary>Same as <see cref="Incoming"/>.</summary>
        FromServer = Incoming
    }

    /// <summary>
    /// Type of a file system operation.
    /// </summary>
    public enum OperationType
    {
        /// <summary>Folder listing.</summary>
        Populate = 0,

        /// <summary>File content read.</summary>
        Read = 1,

        /// <summary>Item creation.</summary>
        Create = 2,

        /// <summary>Item content or metadata update.</summary>
        Update = 3,

        /// <summary>File content write.</summary>
        Write = 4,

        /// <summary>Item deletion.</summary>
        Delete = 5,

        /// <summary>Item deletion completed.</summary>
        DeleteCompletion = 6,

        /// <summary>Item rename.</summary>
        Rename = 7,

        /// <summary>Item move.</summary>
        Move = 8,

        /// <summary>Item move to a new path.</summary>
        MoveTo = 9,

        /// <summary>Metadata read.</summary>
        GetMetadata = 10,

        /// <summary>Item lock.</summary>
        Lock = 11,

        /// <summary>Item unlock.</summary>
        Unlock = 12,

        /// <summary>Metadata update.</summary>
        UpdateMetadata = 13,

        /// <summary>File content removal.</summary>
        Dehydrate = 14,

        /// <summary>Placeholders transfer into a folder.</summary>
        CfTransferPlaceholders = 15
    }

    /// <summary>
    /// Status of an operation. Success is 0. Every failure has bit 0 set plus a bit of its own,
    /// so all failures are odd; a success variant is even.
    /// </summary>
    public enum OperationStatus
    {
        /// <summary>The operation succeeded.</summary>
        Success = 0,

        /// <summary>The operation failed.</summary>
        Failed = 1,

        /// <summary>An exception or a platform error stopped the operation.</summary>
        Exception = Failed | 1 << 1,

        /// <summary>A filter skipped the operation.</summary>
        Filtered = Failed | 1 << 2,

        /// <summary>The item was not found.</summary>
        NotFound = Failed | 1 << 3,

        /// <summary>The parent item was not found.</summary>
        ParentNotFound = Failed | 1 << 4,

        /// <summary>The folder is not populated.</summary>
        NotPopulated = Failed | 1 << 5,

        /// <summary>The item is being changed by another operation.</summary>
        Conflict = Failed | 1 << 6,

        /// <summary>The target folder is not populated.</summary>
        TargetNotPopulated = Failed | 1 << 7,

        /// <summary>The operation was cancelled.</summary>
        Cancelled = Failed | 1 << 8,

        /// <summary>The operation was cancelled for a generic reason.</summary>
        GenericCancel = Failed | 1 << 9,

        /// <summary>Nothing was changed, for example the item is already in sync.</summary>
        NotChanged = Failed | 1 << 10,

        /// <summary>The operation is not valid in the item's current state.</summary>
        InvalidOperation = Failed | 1 << 11,

        /// <summary>The synchronization was deferred and cancelled.</summary>
        SyncDeferredCancel = Failed | 1 << 12,

        /// <summary>The synchronization was cancelled by the user.</summary>
        SyncCancelledByUser = Failed | 1 << 13,

        /// <summary>The platform cancelled the operation.</summary>
        NtStatusCanceled = Failed | 1 << 14,

        /// <summary>The operation succeeded but the item was not marked in sync.</summary>
        PlaceholderStateNotSet = Failed | 1 << 15,

        /// <summary>The platform reports the file as deleted.</summary>
        NtStatusFileDeleted = Failed | 1 << 16,

        /// <summary>The operation is not allowed on the root item.</summary>
        RootItem = Failed | 1 << 17,

        /// <summary>The operation is not supported.</summary>
        NotSupported = Failed | 1 << 18,

        /// <summary>The item needed no processing.</summary>
        Skipped = Failed | 1 << 19,

        /// <summary>The communication with the client failed.</summary>
        ClientCommunicationError = Failed | 1 << 20,

        /// <summary>The synchronization data is corrupted.</summary>
        CorruptedSyncData = Failed | 1 << 21,

        /// <summary>The item is in use.</summary>
        InUse = Failed | 1 << 22,

        /// <summary>The item is locked.</summary>
        Locked = Failed | 1 << 23,

        /// <summary>The synchronization is paused or already running.</summary>
        SynchronizationPaused = Failed | 1 << 24,

        /// <summary>The operation succeeded and the item is in sync.</summary>
        SuccessInSync = 1 << 25
    }

    /// <summary>
    /// Custom property operation.
    /// </summary>
    public enum PropertyOperation
    {
        /// <summary>The property was saved.</summary>
        Save,

        /// <summary>The property was deleted.</summary>
        Delete
    }

    /// <summary>
    /// State of the synchronization service.
    /// </summary>
    public enum SynchronizationState
    {
        /// <summary>The service is stopped.</summary>
        Stopped,

        /// <summary>The service is starting.</summary>
        Starting,

        /// <summary>The service waits for the next run.</summary>
        Idle,

        /// <summary>The service is synchronizing.</summary>
        Processing
    }

    /// <summary>
    /// Type of a remote storage change.
    /// </summary>
    public enum Change
    {
        /// <summary>The item was created, changed or moved.</summary>
        Changed,

        /// <summary>The item was deleted.</summary>
        Deleted
    }

    /// <summary>
    /// Side on which a conflicting item is modified.
    /// </summary>
    public enum Modified
    {
    }
}

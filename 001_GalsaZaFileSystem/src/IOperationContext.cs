namespace GalsaZa.FileSystem
{
    /// <summary>
    /// Context of a file system operation.
    /// </summary>
    public interface IOperationContext
    {
        /// <summary>The filter that ran last on this operation.</summary>
        IFileSystemFilter Filter { get; set; }

        /// <summary>The process that started the operation.</summary>
        IProcessInfo ProcessInfo { get; }

        /// <summary>Custom data of the item.</summary>
        ICustomData Properties { get; }

        /// <summary>Remote storage item ID.</summary>
        byte[] RemoteStorageItemId { get; }
    }

    /// <summary>
    /// Process that started an operation.
    /// </summary>
    public interface IProcessInfo
    {
        /// <summary>Process ID.</summary>
        uint ProcessId { get; }

        /// <summary>Path to the process executable.</summary>
        string ImagePath { get; }
    }

    /// <summary>
    /// Context of a call into the remote storage.
    /// </summary>
    public interface IContext
    {
    }

    /// <summary>
    /// Holds the result of an operation.
    /// </summary>
    public interface IResultContextBase
    {
        /// <summary>Operation result.</summary>
        OperationResult Result { get; set; }
    }

    /// <summary>
    /// Holds the result of an operation and whether the item is to be marked in sync.
    /// </summary>
    public interface IInSyncResultContext : IResultContextBase
    {
        /// <summary>Whether the item is marked in sync after the operation.</summary>
        bool SetInSync { get; set; }
    }
}

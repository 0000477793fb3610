using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace GalsaZa.FileSystem.Windows
{
    /// <summary>A file or folder of the remote storage, as the application implements it.</summary>
    public interface IFileSystemItemWindows : IFileSystemItem
    {
        /// <summary>Called after the item was deleted locally and the delete was confirmed.</summary>
        Task DeleteCompletionAsync(IOperationContext operationContext, IInSyncResultContext resultContext, CancellationToken cancellationToken = default);

        /// <summary>Called after the item was moved locally and the move was confirmed.</summary>
        Task MoveToCompletionAsync(string targetUserFileSystemPath, byte[] targetFolderRemoteStorageItemId, IOperationContext operationContext, IInSyncResultContext resultContext, CancellationToken cancellationToken = default);
    }

    /// <summary>A file of the remote storage.</summary>
    public interface IFile : IFileSystemItemWindows
    {
        /// <summary>Writes the file's metadata and, when given, its content to the remote storage.</summary>
        Task<IMetadata> WriteAsync(IFileMetadata fileMetadata, Stream content, IOperationContext operationContext, IInSyncResultContext inSyncResultContext, CancellationToken cancellationToken = default);

        /// <summary>Writes <paramref name="length"/> bytes of the file's content from <paramref name="offset"/> on to <paramref name="output"/>.</summary>
        Task ReadAsync(Stream output, long offset, long length, IOperationContext operationContext, CancellationToken cancellationToken = default);
    }

    /// <summary>A folder of the remote storage.</summary>
    public interface IFolder : IFileSystemItemWindows
    {
        /// <summary>Creates a file in the folder; returns the new file's metadata with its remote id.</summary>
        Task<IMetadata> CreateFileAsync(IFileMetadata fileMetadata, Stream content, IOperationContext operationContext, IInSyncResultContext inSyncResultContext, CancellationToken cancellationToken = default);

        /// <summary>Creates a folder in the folder; returns the new folder's metadata with its remote id.</summary>
        Task<IMetadata> CreateFolderAsync(IFolderMetadata folderMetadata, IOperationContext operationContext, IInSyncResultContext inSyncResultContext, CancellationToken cancellationToken = default);

        /// <summary>Returns the folder's children through the listing context.</summary>
        Task GetChildrenAsync(string pattern, IOperationContext operationContext, IFolderListingResultContext resultContext, CancellationToken cancellationToken = default);

        /// <summary>Writes the folder's metadata to the remote storage.</summary>
        Task<IMetadata> WriteAsync(IFolderMetadata folderMetadata, IOperationContext operationContext, IInSyncResultContext inSyncResultContext, CancellationToken cancellationToken = default);
    }

    /// <summary>How an item is locked.</summary>
    public enum LockMode
    {
        /// <summary>Not locked.</summary>
        None = 0,
        /// <summary>Locked by the engine when the file was opened for editing.</summary>
        Auto = 1,
        /// <summary>Locked by the user.</summary>
        Manual = 2,
    }

    /// <summary>An item of the remote storage that can be locked.</summary>
    public interface ILock
    {
        /// <summary>Locks the item.</summary>
        Task LockAsync(LockMode lockMode, IOperationContext operationContext, CancellationToken cancellationToken = default);

        /// <summary>How the item is locked.</summary>
        Task<LockMode> GetLockModeAsync(IOperationContext operationContext, CancellationToken cancellationToken = default);

        /// <summary>Unlocks the item.</summary>
        Task UnlockAsync(IOperationContext operationContext, CancellationToken cancellationToken = default);
    }

    /// <summary>Shell verbs an item can be opened with.</summary>
    public enum Verb
    {
        /// <summary>The default verb.</summary>
        Default,
        /// <summary>Open.</summary>
        Open,
        /// <summary>Edit.</summary>
        Edit,
        /// <summary>Open with another program.</summary>
        OpenWith,
        /// <summary>Print.</summary>
        Print,
        /// <summary>Show the item in its folder.</summary>
        ShowInFolder,
    }

    /// <summary>The handler of an item's local changes; <see cref="EngineWindows.ClientNotifications"/> gives it.</summary>
    public interface IClientNotifications
    {
        /// <summary>Returns the remote item's metadata; the outcome is left in the context's result.</summary>
        Task<IMetadata> GetMetadataAsync(IResultContextBase context, CancellationToken cancellationToken);

        /// <summary>Locks the item in the remote storage.</summary>
        Task<OperationResult> LockAsync(LockMode lockMode, CancellationToken cancellationToken);

        /// <summary>Unlocks the item in the remote storage; without <paramref name="force"/> an item with local changes stays locked.</summary>
        Task<OperationResult> UnlockItemAsync(bool force, CancellationToken cancellationToken);

        /// <summary>Opens the item with a shell verb; true if the shell started the action.</summary>
        bool ExecVerb(Verb verb = Verb.Default);
    }

    /// <summary>Receives changes of a remote item for its placeholder.</summary>
    public interface IServerNotifications : IServerCollectionNotifications
    {
        /// <summary>Moves the item to a path; a missing source is created there from the metadata.</summary>
        Task<OperationResult> MoveToAsync(string userFileSystemNewPath, IMetadata metadata);

        /// <summary>Moves the item to a path.</summary>
        Task<OperationResult> MoveToAsync(string userFileSystemNewPath);
    }

    /// <summary>A folder of the remote storage that gives the changes since a sync token.</summary>
    public interface ISynchronizationCollection
    {
        /// <summary>The changes since a sync token.</summary>
        Task<Synchronization.IChanges> GetChangesAsync(string syncToken, bool deep, long? limit, CancellationToken cancellationToken = default);
    }
}

namespace GalsaZa.FileSystem
{
    /// <summary>Attributes and times of a file or folder.</summary>
    public interface IFileSystemBasicInfo
    {
        /// <summary>Attributes.</summary>
        System.IO.FileAttributes? Attributes { get; set; }
        /// <summary>Creation time.</summary>
        System.DateTimeOffset? CreationTime { get; set; }
        /// <summary>Last write time.</summary>
        System.DateTimeOffset? LastWriteTime { get; set; }
        /// <summary>Last access time.</summary>
        System.DateTimeOffset? LastAccessTime { get; set; }
        /// <summary>Change time.</summary>
        System.DateTimeOffset? ChangeTime { get; set; }
    }
}

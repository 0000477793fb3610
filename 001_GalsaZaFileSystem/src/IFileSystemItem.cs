using System;
using System.Threading;
using System.Threading.Tasks;

namespace GalsaZa.FileSystem
{
    /// <summary>
    /// File or folder in the remote storage.
    /// </summary>
    public interface IFileSystemItem
    {
        /// <summary>Deletes the item.</summary>
        Task DeleteAsync(IOperationContext operationContext, IResultContextBase resultContext, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>Returns the item's metadata.</summary>
        Task<IMetadata> GetMetadataAsync(IOperationContext operationContext, IResultContextBase resultContext, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>Moves the item.</summary>
        Task MoveToAsync(string targetUserFileSystemPath, byte[] targetParentItemId, IOperationContext operationContext, IResultContextBase resultContext, CancellationToken cancellationToken = default(CancellationToken));
    }

    /// <summary>
    /// Filters file system operations.
    /// </summary>
    public interface IFileSystemFilter
    {
        /// <summary>Returns true to skip the operation.</summary>
        Task<bool> FilterAsync(SyncDirection direction, OperationType operationType, string userFileSystemPath, FileSystemItemType itemType, string userFileSystemNewPath, IOperationContext operationContext);
    }

    /// <summary>
    /// Applies remote storage changes to a user file system item.
    /// </summary>
    public interface IServerCollectionNotifications
    {
        /// <summary>Creates items in this folder.</summary>
        Task<OperationResult> CreateAsync(IMetadata[] newItemsInfo);

        /// <summary>Updates the item.</summary>
        Task<OperationResult> UpdateAsync(IMetadata metadata);

        /// <summary>Deletes the item.</summary>
        Task<OperationResult> DeleteAsync();

        /// <summary>Moves the item to another folder or name.</summary>
        Task<OperationResult> MoveToAsync(byte[] targetParentRemoteStorageId, string targetFileName, IMetadata metadata);
    }

    /// <summary>
    /// Items changed locally and not yet synchronized.
    /// </summary>
    public interface IItemsChange
    {
    }

    /// <summary>
    /// Menu command.
    /// </summary>
    public interface IMenuCommand
    {
    }
}

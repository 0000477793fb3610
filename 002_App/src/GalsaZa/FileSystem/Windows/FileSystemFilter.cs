using System.Threading.Tasks;

namespace GalsaZa.FileSystem.Windows
{
    /// <summary>
    /// Abstract class that is a sample implementation of the <see cref="IFileSystemFilter"/> interface.
    /// </summary>
    public abstract class FileSystemFilter : IFileSystemFilter
    {
        /// <inheritdoc/>
        public virtual Task<bool> FilterAsync(SyncDirection direction, OperationType operationType, string path, FileSystemItemType itemType, string newPath, IOperationContext operationContext)
        {
            // Derived filters call this first, so the context names the last filter run, not only
            // the one that skipped the operation.
            if (operationContext != null)
                operationContext.Filter = this;

            // Returning false means the operation is not skipped.
            return Task.FromResult(false);
        }
    }
}

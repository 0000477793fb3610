using System;
using System.Threading.Tasks;

namespace GalsaZa.FileSystem.Windows
{
    /// <summary>
    /// Windows can assign ErrorStatus to placeholders and directories in some scenarios. From this filter it is possible
    /// to ignore placeholders and directories with ErrorStatus.
    /// </summary>
    public class ErrorStatusFilter : FileSystemFilter
    {
        /// <summary>
        /// False by default, so every read of an item in error is skipped.
        /// </summary>
        bool updateInSyncItems = false;

        /// <summary>
        /// Create filter that ignores placeholders and directories with ErrorStatus.
        /// </summary>
        /// <param name="updateInSyncItems">
        /// Set to true to update items that are locally in sync with the server even if they are in ErrorStatus.        
        /// </param>
        public ErrorStatusFilter(bool updateInSyncItems = false)
        {
            this.updateInSyncItems = updateInSyncItems;
        }

        /// <inheritdoc />
        public async override Task<bool> FilterAsync(SyncDirection direction, OperationType operationType, 
            string path, FileSystemItemType itemType, string newPath, IOperationContext operationContext)
        {
            await base.FilterAsync(direction, operationType, path, itemType, newPath, operationContext);            

            // Writes, creates and other operations are never skipped by this filter, even for
            // items in error.
            if (operationType == OperationType.Read)
            {
                // If the status cannot be read, the read is not skipped.
                if ((!string.IsNullOrWhiteSpace(path) && PlaceholderItem.TryGetErrorStatus(path, out bool hasErrorStatus)) && hasErrorStatus)
                {
                        // Item may have been marked by Windows with ErrorStatus in some circumstances.
                        // Update in sync items.
                        if (updateInSyncItems && direction== SyncDirection.FromServer)
                        {
                            // Find out whether the file or folder is locally in sync with the same file/folder on the server.
                            // True - local file is in sync.
                            // False - local file is not in sync.
                            // Null - local file path does not exist.
                            if (PlaceholderItem.TryGetInSyncByPath(path, out bool? inSync, out WindowsApi.ErrorInfo error) && inSync.Value)
                            {
                                // Update the file as the metadata is in-sync (e.g. the ETag and date modified are the same).
                                return false;
                            }

                        }
                        // Error status detected.
                    return true;
                }
                // No error status or unable to get error status.
            }

            return false;
        }
    }
}

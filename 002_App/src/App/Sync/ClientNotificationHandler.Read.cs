using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using FileSystemCache;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;

namespace App.Sync
{
    internal partial class ClientNotificationHandler : ClientNotificationBase, IClientNotifications
    {
        /// <summary>
        /// Reads a range of the file's content from the remote storage (the application's
        /// <see cref="IFile"/>) into <paramref name="output"/>, unless a filter skips the read.
        /// </summary>
        internal async Task<OperationResult> ReadContentAsync(Stream output, long offset, long length, CancellationToken cancellationToken)
        {
            OperationResult result = new OperationResult(OperationStatus.Success);
            try
            {
                WindowsOperationContextBase context = new WindowsOperationContextBase(GetPlaceholder()?.RemoteStorageItemId, engine.Placeholders.GetFile(itemPath).Properties);
                if (await engine.FilterAsync(SyncDirection.Incoming, OperationType.Read, itemPath, FileSystemItemType.File, null, context))
                {
                    return result.SetFiltered(context.Filter);
                }
                IFile file = (IFile)await GetItemAsync();
                await file.ReadAsync(output, offset, length, context, cancellationToken);
                return result.SetSucess(1);
            }
            catch (Exception ex)
            {
                return result.SetException(ex);
            }
        }
    }
}

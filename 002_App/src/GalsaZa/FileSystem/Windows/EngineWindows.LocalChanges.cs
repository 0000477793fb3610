using System.Threading;
using System.Threading.Tasks;
using App.Reflection;
using App.Sync;
using Native;

namespace GalsaZa.FileSystem.Windows
{
    /// <summary>The requests of the operating system about local deletes and moves, sent on to the remote storage.</summary>
    public abstract partial class EngineWindows
    {
        /// <summary>
        /// The operating system asks whether an item may be deleted: the remote item is deleted and
        /// the store forgets it, or the delete is refused.
        /// </summary>
        private async Task NotifyDeleteAsync(CldApi.RequestData request)
        {
            CancellationToken cancellationToken = CancellationTokenSource.Token;
            ConfirmationResultContext confirmation = new ConfirmationResultContext(request, this, cancellationToken);
            ulong fileId = ParentIdResolver.GetFileId(request.Path);
            OperationResult result = await GetClientNotificationHandler(request.Path, Logger).DeleteWithCompletionAsync(
                fileId, ParentIdResolver.GetFileId(System.IO.Path.GetDirectoryName(request.Path)), System.IO.Path.GetFileName(request.Path),
                GetRequestContext(request, fileId), confirmation, cancellationToken);
            if (!result.IsSuccess)
            {
                confirmation.ReturnErrorResult(CloudFileStatus.STATUS_CLOUD_FILE_REQUEST_CANCELED);
            }
        }

        /// <summary>
        /// The operating system asks whether an item may be renamed or moved: the remote item is
        /// moved (deleted when the target is outside the sync root), or the move is refused.
        /// </summary>
        private async Task NotifyRenameAsync(CldApi.RequestData request)
        {
            CancellationToken cancellationToken = CancellationTokenSource.Token;
            ConfirmationResultContext confirmation = new ConfirmationResultContext(request, this, cancellationToken);
            ulong fileId = ParentIdResolver.GetFileId(request.Path);
            string targetFolder = System.IO.Path.GetDirectoryName(request.TargetPath);
            byte[] targetFolderId = null;
            if (IsThisDrivePath(targetFolder))
            {
                Placeholders.GetItem(targetFolder).TryGetRemoteStorageItemId(out targetFolderId);
            }
            OperationResult result = await GetClientNotificationHandler(request.Path, Logger).MoveToAsync(
                request.TargetPath, targetFolderId, fileId, ParentIdResolver.GetFileId(System.IO.Path.GetDirectoryName(request.Path)), System.IO.Path.GetFileName(request.Path),
                GetRequestContext(request, fileId), confirmation, cancellationToken);
            if (result.IsSuccess)
            {
                confirmation.ReturnConfirmationResult();
            }
            else
            {
                confirmation.ReturnErrorResult(CloudFileStatus.STATUS_CLOUD_FILE_REQUEST_CANCELED);
            }
        }

        /// <summary>
        /// The operating system moved an item inside the sync root: the move is completed in the
        /// remote storage and the store and the placeholder follow the item.
        /// </summary>
        private async Task NotifyRenameCompletionAsync(CldApi.RequestData request)
        {
            CancellationToken cancellationToken = CancellationTokenSource.Token;
            if (!Placeholders.TryGetItem(request.Path, out PlaceholderItem item)
                || !(await SyncService.Outgoing.GetMoveOperationAsync(item, cancellationToken) is MoveOperation2 move))
            {
                return;
            }
            MoveContext moveContext = new MoveContext(move.RemoteStorageItemId, move.UserFileSystemPath, move.TargetUserFileSystemPath, item.Properties);
            await new ClientNotificationHandler(move.UserFileSystemPath, move.GetRemoteItemInfo(), this, Logger).MoveToCompletionAsync(
                move.TargetUserFileSystemPath, move.TargetFolderRemoteStorageItemId, move.GetFileId(), move.GetNewName(), move.GetNewParentId(), move.GetOldParentId(), move.GetOldName(),
                moveContext, new InSyncResultContext(), cancellationToken);
        }

        /// <summary>The context of a request about an item: its remote id, properties, file id and identity.</summary>
        private WindowsOperationContextBase GetRequestContext(CldApi.RequestData request, ulong fileId)
        {
            RemoteItemInfo itemInfo = RemoteItemInfo.ParseRemoteItemInfo(request.FileIdentity, FileSystemAccessor.IsActive);
            return new WindowsOperationContextBase(itemInfo?.RemoteStorageItemId, Placeholders.GetItem(request.Path).Properties)
            {
                FileId = fileId,
                FileIdentityData = request.FileIdentity,
            };
        }
    }
}

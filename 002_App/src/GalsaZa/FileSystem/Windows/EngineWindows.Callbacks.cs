using System.Threading;
using System.Threading.Tasks;
using App.Reflection;
using App.Sync;
using Native;

namespace GalsaZa.FileSystem.Windows
{
    /// <summary>The requests of the operating system, dispatched to the handlers of the items.</summary>
    public abstract partial class EngineWindows
    {
        /// <summary>The callbacks the sync root is connected with.</summary>
        private CldApi.CF_CALLBACK_REGISTRATION[] GetCallbacks()
        {
            return new[]
            {
                new CldApi.CF_CALLBACK_REGISTRATION { Type = CldApi.CF_CALLBACK_TYPE.FetchPlaceholders, Callback = FetchPlaceholdersAsync },
                new CldApi.CF_CALLBACK_REGISTRATION { Type = CldApi.CF_CALLBACK_TYPE.NotifyDelete, Callback = NotifyDeleteAsync },
                new CldApi.CF_CALLBACK_REGISTRATION { Type = CldApi.CF_CALLBACK_TYPE.NotifyRename, Callback = NotifyRenameAsync },
                new CldApi.CF_CALLBACK_REGISTRATION { Type = CldApi.CF_CALLBACK_TYPE.NotifyRenameCompletion, Callback = NotifyRenameCompletionAsync },
                new CldApi.CF_CALLBACK_REGISTRATION { Type = CldApi.CF_CALLBACK_TYPE.FetchData, Callback = FetchDataAsync },
                new CldApi.CF_CALLBACK_REGISTRATION { Type = CldApi.CF_CALLBACK_TYPE.NotifyFileOpenCompletion, Callback = FileOpenCompletionAsync },
                new CldApi.CF_CALLBACK_REGISTRATION { Type = CldApi.CF_CALLBACK_TYPE.NotifyFileCloseCompletion, Callback = FileCloseCompletionAsync },
            };
        }

        /// <summary>The operating system asks for the children of a folder; the application lists them.</summary>
        private async Task FetchPlaceholdersAsync(CldApi.RequestData request)
        {
            CancellationToken cancellationToken = CancellationTokenSource.Token;
            RemoteItemInfo folderInfo = RemoteItemInfo.ParseRemoteItemInfo(request.FileIdentity, FileSystemAccessor.IsActive);
            WindowsOperationContextBase context = new WindowsOperationContextBase(folderInfo?.RemoteStorageItemId, Placeholders.GetFolder(request.Path).Properties)
            {
                FileIdentityData = request.FileIdentity,
            };
            FolderListingResultContext listing = new FolderListingResultContext(request, this, request.Path, context, cancellationToken);
            ClientNotificationHandler handler = GetClientNotificationHandler(request.Path, Logger);
            OperationResult result = await handler.PopulateAsync("*", context, listing, cancellationToken);
            if (!result.IsSuccess)
            {
                // The operating system is told that the listing failed.
                listing.ReportStatus(CloudFileStatus.STATUS_CLOUD_FILE_UNSUCCESSFUL);
                Logger.LogError(result.Message, request.Path, null, result.Exception);
            }
        }
    }
}

using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using App.Reflection;
using App.Storage;
using App.Sync;

namespace GalsaZa.FileSystem.Windows
{
    /// <summary>An item's handler for the application, and the operating system's requests about a file's content and its opening.</summary>
    public abstract partial class EngineWindows
    {
        /// <summary>Locks, unlocks, reads the metadata of or opens the item at a path, as its local handler does.</summary>
        public IClientNotifications ClientNotifications(string userFileSystemPath, ILogger logger = null)
        {
            return GetClientNotificationHandler(userFileSystemPath, logger ?? Logger);
        }

        /// <summary>The operating system asks for the content of a file (it is opened or hydrated); it is read from the remote storage.</summary>
        private async Task FetchDataAsync(CldApi.RequestData request)
        {
            using MemoryStream content = new MemoryStream();
            OperationResult result = await GetClientNotificationHandler(request.Path, Logger).ReadContentAsync(content, 0, new FileInfo(request.Path).Length, CancellationTokenSource.Token);
            if (result.Exception != null)
            {
                Logger.LogError(result.Message, request.Path, null, result.Exception);
            }
            byte[] data = content.ToArray();
            GCHandle pinned = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                CldApi.CfExecute(request, CldApi.CF_OPERATION_PARAMETERS.Create(new CldApi.CF_OPERATION_PARAMETERS.TRANSFERDATA
                {
                    CompletionStatus = result.IsSuccess ? NativeStatus.STATUS_SUCCESS : (NativeStatus)CloudFileStatus.STATUS_CLOUD_FILE_UNSUCCESSFUL,
                    Buffer = pinned.AddrOfPinnedObject(),
                    Offset = 0,
                    Length = data.Length,
                }), CldApi.CfOperationType.TransferData);
            }
            finally
            {
                pinned.Free();
            }
        }

        /// <summary>
        /// A file was opened: with <see cref="AutoLock"/> the open is counted, so that the
        /// automatic lock is released only when the last handle is closed, and the file is locked
        /// in the remote storage.
        /// </summary>
        private async Task FileOpenCompletionAsync(CldApi.RequestData request)
        {
            if (!AutoLock || !File.Exists(request.Path)) return;
            SyncService.ItemTracker.Increment(request.Path);
            ClientNotificationHandler handler = GetClientNotificationHandler(request.Path, Logger);
            WindowsOperationContextBase context = new WindowsOperationContextBase(handler.GetPlaceholder()?.RemoteStorageItemId, Placeholders.GetFile(request.Path).Properties)
            {
                ProcessInfo = new NativeProcessInfo(request.ProcessInfo),
            };
            OperationResult result = await handler.AutoLockAsync(FileSystemItemType.File, true, context, CancellationTokenSource.Token);
            if (result.Exception != null)
            {
                Logger.LogError(result.Message, request.Path, null, result.Exception);
            }
        }

        /// <summary>A file was closed; once no handle is left, the sync service releases its automatic lock.</summary>
        private async Task FileCloseCompletionAsync(CldApi.RequestData request)
        {
            if (AutoLock && File.Exists(request.Path)) SyncService.ItemTracker.Decrement(request.Path);
        }
    }
}

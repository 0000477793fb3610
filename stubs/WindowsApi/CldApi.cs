// Stand-in for the Windows Cloud Files API (cldapi.dll): placeholder info, in-sync state,
// convert, revert, update, and CfExecute (transfer placeholders, acknowledge). It works on the
// per-file state table of FileSystemState over the real files. The README names this stand-in.
using System;
using System.IO;
using System.Runtime.InteropServices;
using App.Interop;
using Handles;
using WindowsApi;

namespace App.Reflection
{
    /// <summary>Cloud Files API functions, structures and flags.</summary>
    internal static class CldApi
    {
        public enum InSyncState { NotInSync = 0, InSync = 1 }

        public enum SetInSyncFlags { None = 0 }

        [Flags]
        public enum PlaceholderFlags { None = 0, MarkInSync = 1, Dehydrate = 2, ClearInSync = 4 }

        [Flags]
        public enum HydrationFlags { None = 0, MarkInSync = 1, Dehydrate = 2 }

        public enum RevertFlags { None = 0 }

        [Flags]
        public enum PlaceholderCreateFlags { None = 0, DisableOnDemandPopulation = 1, MarkInSync = 2 }

        [Flags]
        public enum PopulationFlags { None = 0, DisableOnDemandPopulation = 2 }

        [Flags]
        public enum CF_CALLBACK_CACHEFETCH_DATA_FLAGS { None = 0 }

        public enum CfOperationType { TransferPlaceholders, Acknowledge, TransferData }

        /// <summary>CF_PLACEHOLDER_BASIC_INFO.</summary>
        public struct CF_PLACEHOLDER_BASIC_INFO
        {
            public InSyncState InSyncState;
            public byte[] FileIdentity;
            public uint FileIdentityLength;
            public ulong SyncRootFileId;
        }

        /// <summary>CF_FS_METADATA.</summary>
        public struct PlaceholderMetadataNative
        {
            public FileApi.BasicFileInfo BasicInfo;
            public long FileSize;
        }

        /// <summary>CF_PLACEHOLDER_CREATE_INFO.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct CreatePlaceholderInfo
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string RelativeFileName;
            public PlaceholderMetadataNative FsMetadata;
            public IntPtr FileIdentity;
            public uint FileIdentityLength;
            public PlaceholderCreateFlags Flags;
            public int Result;
            public long CreateUsn;
        }

        /// <summary>What the OS hands to a callback: the item's path and its identity blob.</summary>
        public class RequestData
        {
            public string Path;
            public byte[] FileIdentity;
            /// <summary>The new path of a rename; null for other callbacks.</summary>
            public string TargetPath;
            /// <summary>CF_PROCESS_INFO of the process that caused the request; zero when none.</summary>
            public IntPtr ProcessInfo;
            /// <summary>The status the engine acknowledged the request with (CfExecute Acknowledge).</summary>
            public NativeStatus CompletionStatus;
        }

        /// <summary>CF_CALLBACK_TYPE: the requests the OS raises towards a connected sync root.</summary>
        public enum CF_CALLBACK_TYPE { FetchPlaceholders, FetchData, NotifyDelete, NotifyRename, NotifyRenameCompletion, NotifyFileOpenCompletion, NotifyFileCloseCompletion }

        /// <summary>CF_CALLBACK: the OS waits until the engine has answered.</summary>
        public delegate System.Threading.Tasks.Task CF_CALLBACK(RequestData request);

        /// <summary>CF_CALLBACK_REGISTRATION.</summary>
        public struct CF_CALLBACK_REGISTRATION
        {
            public CF_CALLBACK_TYPE Type;
            public CF_CALLBACK Callback;
        }

        /// <summary>CF_OPERATION_PARAMETERS. A class here, so results written by CfExecute reach the caller.</summary>
        public class CF_OPERATION_PARAMETERS
        {
            public struct TRANSFERPLACEHOLDERS_BYVAL
            {
                public IntPtr PlaceholderArray;
                public uint PlaceholderCount;
                public PopulationFlags Flags;
                public NativeStatus CompletionStatus;
                public long PlaceholderTotalCount;
                public uint EntriesProcessed;
            }

            public struct CACHEFETCHDATA_ANYVERSION
            {
                public NativeStatus CompletionStatus;
                public CF_CALLBACK_CACHEFETCH_DATA_FLAGS Flags;
            }

            public TRANSFERPLACEHOLDERS_BYVAL TransferPlaceholders;
            public CACHEFETCHDATA_ANYVERSION Acknowledge;

            /// <summary>TRANSFERDATA: a range of a file's content.</summary>
            public struct TRANSFERDATA
            {
                public NativeStatus CompletionStatus;
                public IntPtr Buffer;
                public long Offset;
                public long Length;
            }

            public TRANSFERDATA TransferData;

            public static CF_OPERATION_PARAMETERS Create(TRANSFERDATA value) => new CF_OPERATION_PARAMETERS { TransferData = value };

            public static CF_OPERATION_PARAMETERS Create(TRANSFERPLACEHOLDERS_BYVAL value) => new CF_OPERATION_PARAMETERS { TransferPlaceholders = value };

            public static CF_OPERATION_PARAMETERS Create(CACHEFETCHDATA_ANYVERSION value) => new CF_OPERATION_PARAMETERS { Acknowledge = value };
        }

        private static PlaceholderEntry EntryOf(NativeHandle handle, bool create, out string path)
        {
            path = FileSystemState.PathOf((IntPtr)handle);
            return path == null ? null : FileSystemState.Get(path, create);
        }

        /// <summary>CfGetPlaceholderInfo: throws when the item is not a placeholder.</summary>
        public static T CfGetPlaceholderInfo<T>(NativeHandle handle) where T : struct
        {
            ErrorInfo hr = PlaceholderNative.GetPlaceholderInfo(handle, out CF_PLACEHOLDER_BASIC_INFO info);
            hr.ThrowIfFailed(null);
            return (T)(object)info;
        }

        public static ErrorInfo CfSetInSyncState(NativeHandle handle, InSyncState state, SetInSyncFlags flags, ref long usn)
        {
            PlaceholderEntry entry = EntryOf(handle, false, out string path);
            if (entry == null) return FileSystemState.Fail(FileSystemState.ErrorInvalidHandle);
            if (!entry.IsPlaceholder) return FileSystemState.Fail(FileSystemState.ErrorNotACloudFile);
            entry.InSync = state == InSyncState.InSync;
            usn = FileSystemState.GetUsn(path);
            return FileSystemState.Ok();
        }

        public static ErrorInfo CfConvertToPlaceholder(NativeHandle handle, IntPtr identity, uint identityLength, HydrationFlags flags, out long usn, IntPtr overlapped)
        {
            usn = 0;
            PlaceholderEntry entry = EntryOf(handle, true, out string path);
            if (entry == null) return FileSystemState.Fail(FileSystemState.ErrorInvalidHandle);
            entry.IsPlaceholder = true;
            entry.Identity = Copy(identity, identityLength);
            entry.InSync = (flags & HydrationFlags.MarkInSync) != 0;
            // A local file converted without being marked in sync holds content the remote item lacks.
            entry.Modified = !entry.InSync;
            usn = FileSystemState.GetUsn(path);
            return FileSystemState.Ok();
        }

        public static ErrorInfo CfRevertPlaceholder(NativeHandle handle, RevertFlags flags, IntPtr overlapped)
        {
            string path = FileSystemState.PathOf((IntPtr)handle);
            if (path == null) return FileSystemState.Fail(FileSystemState.ErrorInvalidHandle);
            FileSystemState.Remove(path);
            return FileSystemState.Ok();
        }

        public static ErrorInfo CfUpdatePlaceholder(NativeHandle handle, ref PlaceholderMetadataNative metadata, IntPtr identity, uint identityLength, object dehydrateRanges, uint dehydrateRangeCount, PlaceholderFlags flags, ref long usn, IntPtr overlapped)
        {
            ErrorInfo hr = PlaceholderNative.UpdatePlaceholder(handle, IntPtr.Zero, identity, identityLength, dehydrateRanges, dehydrateRangeCount, flags, ref usn, overlapped);
            string path = FileSystemState.PathOf((IntPtr)handle);
            if (hr.Succeeded() && path != null)
            {
                // A file takes the size of the remote content; content on the disk of another size
                // no longer fits it and is dropped, so it is fetched again when read.
                PlaceholderEntry entry = FileSystemState.Get(path, false);
                lock (entry)
                {
                    if (File.Exists(path) && (entry.Offline || new FileInfo(path).Length != metadata.FileSize))
                    {
                        using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                        {
                            stream.SetLength(0);
                            stream.SetLength(metadata.FileSize);
                        }
                        entry.Offline = true;
                    }
                    FileApi.ApplyBasicInfo(path, metadata.BasicInfo);
                    entry.Written = FileSystemState.Written(path);
                }
            }
            return hr;
        }

        /// <summary>
        /// CfExecute: TransferPlaceholders creates the given placeholders in the requested folder
        /// and reports how many it created; Acknowledge only completes the request.
        /// </summary>
        public static ErrorInfo CfExecute(RequestData request, CF_OPERATION_PARAMETERS parameters, CfOperationType type)
        {
            if (type == CfOperationType.TransferData)
            {
                return TransferData(request.Path, parameters.TransferData);
            }
            if (type != CfOperationType.TransferPlaceholders)
            {
                request.CompletionStatus = parameters.Acknowledge.CompletionStatus;
                return FileSystemState.Ok();
            }

            TransferPlaceholders(request, parameters);
            return FileSystemState.Ok();
        }

        private static void TransferPlaceholders(RequestData request, CF_OPERATION_PARAMETERS parameters)
        {
            CF_OPERATION_PARAMETERS.TRANSFERPLACEHOLDERS_BYVAL transfer = parameters.TransferPlaceholders;
            int size = Marshal.SizeOf<CreatePlaceholderInfo>();
            uint processed = 0;
            for (int i = 0; i < transfer.PlaceholderCount; i++)
            {
                CreatePlaceholder(request.Path, Marshal.PtrToStructure<CreatePlaceholderInfo>(transfer.PlaceholderArray + i * size));
                processed++;
            }
            transfer.EntriesProcessed = processed;
            parameters.TransferPlaceholders = transfer;
            // A folder listed with on-demand population disabled is not asked for again.
            if ((transfer.Flags & PopulationFlags.DisableOnDemandPopulation) != 0)
            {
                FileSystemState.Get(request.Path, true).Offline = false;
            }
        }

        /// <summary>
        /// CfRegisterSyncRoot: the folder becomes a sync root, a placeholder folder in sync whose
        /// children are not listed yet. Registering again keeps the folder's state.
        /// </summary>
        public static ErrorInfo CfRegisterSyncRoot(string syncRootPath)
        {
            PlaceholderEntry entry = FileSystemState.Get(syncRootPath, true);
            if (entry == null) return FileSystemState.Fail(FileSystemState.ErrorFileNotFound);
            if (!entry.IsPlaceholder)
            {
                entry.IsPlaceholder = true;
                entry.InSync = true;
                entry.Offline = true;
            }
            entry.SyncRootFileId = FileSystemState.GetFileId(syncRootPath).Value;
            return FileSystemState.Ok();
        }

        /// <summary>CfConnectSyncRoot: the OS raises the registered callbacks for items below the root.</summary>
        public static ErrorInfo CfConnectSyncRoot(string syncRootPath, CF_CALLBACK_REGISTRATION[] callbackTable, out long connectionKey)
        {
            connectionKey = 0;
            PlaceholderEntry entry = FileSystemState.Get(syncRootPath, false);
            if (entry == null || entry.SyncRootFileId == 0) return FileSystemState.Fail(FileSystemState.ErrorNotACloudFile);
            connectionKey = CloudFilesHost.Connect(FileSystemState.Normalize(syncRootPath), callbackTable);
            return FileSystemState.Ok();
        }

        /// <summary>CfDisconnectSyncRoot.</summary>
        public static ErrorInfo CfDisconnectSyncRoot(long connectionKey)
        {
            CloudFilesHost.Disconnect(connectionKey);
            return FileSystemState.Ok();
        }

        /// <summary>CfCreatePlaceholders: creates placeholders in a folder.</summary>
        public static ErrorInfo CfCreatePlaceholders(string basePath, CreatePlaceholderInfo[] infos, uint count, out uint created)
        {
            created = 0;
            for (int i = 0; i < count; i++)
            {
                CreatePlaceholder(basePath, infos[i]);
                created++;
            }
            return FileSystemState.Ok();
        }

        /// <summary>
        /// CfHydratePlaceholder: the OS asks the connected engine for the content (FETCH_DATA) and
        /// fails when the content did not arrive.
        /// </summary>
        public static ErrorInfo CfHydratePlaceholder(string path, long offset, long length)
        {
            PlaceholderEntry entry = FileSystemState.Get(path, false);
            if (entry == null) return FileSystemState.Fail(FileSystemState.ErrorFileNotFound);
            if (!entry.IsPlaceholder) return FileSystemState.Fail(FileSystemState.ErrorNotACloudFile);
            if (entry.Offline) CloudFilesHost.Hydrate(path);
            return entry.Offline ? FileSystemState.Fail(ErrorCloudFileUnsuccessful) : FileSystemState.Ok();
        }

        /// <summary>ERROR_CLOUD_FILE_UNSUCCESSFUL.</summary>
        private const int ErrorCloudFileUnsuccessful = 389;

        /// <summary>Writes a range the engine transferred into the file; the file is on the disk once its end arrived.</summary>
        private static ErrorInfo TransferData(string path, CF_OPERATION_PARAMETERS.TRANSFERDATA data)
        {
            PlaceholderEntry entry = FileSystemState.Get(path, false);
            if (entry == null || !entry.IsPlaceholder) return FileSystemState.Fail(FileSystemState.ErrorNotACloudFile);
            if (data.CompletionStatus != NativeStatus.STATUS_SUCCESS) return FileSystemState.Ok();
            byte[] bytes = Copy(data.Buffer, (uint)data.Length);
            lock (entry)
            {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                {
                    stream.Position = data.Offset;
                    stream.Write(bytes, 0, bytes.Length);
                    if (data.Offset + data.Length >= stream.Length) entry.Offline = false;
                }
                entry.Written = FileSystemState.Written(path);
            }
            return FileSystemState.Ok();
        }

        /// <summary>CfDehydratePlaceholder: the content is dropped; the file keeps its size.</summary>
        public static ErrorInfo CfDehydratePlaceholder(string path, long offset, long length)
        {
            PlaceholderEntry entry = FileSystemState.Get(path, false);
            if (entry == null) return FileSystemState.Fail(FileSystemState.ErrorFileNotFound);
            if (!entry.IsPlaceholder) return FileSystemState.Fail(FileSystemState.ErrorNotACloudFile);
            lock (entry)
            {
                long size = new FileInfo(path).Length;
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                {
                    stream.SetLength(0);
                    stream.SetLength(size);
                }
                entry.Offline = true;
                entry.Written = FileSystemState.Written(path);
            }
            return FileSystemState.Ok();
        }

        /// <summary>Creates one placeholder (a file of the given size, or a folder) with its identity.</summary>
        private static void CreatePlaceholder(string basePath, CreatePlaceholderInfo info)
        {
            string path = System.IO.Path.Combine(basePath, info.RelativeFileName);
            bool folder = (info.FsMetadata.BasicInfo.FileAttributes & CreateOptions.Directory) != 0;
            bool exists = folder ? Directory.Exists(path) : File.Exists(path);
            // Windows creates a placeholder in one step. Here a new item is made in the temporary
            // folder (on the same volume, so it keeps its id), given its state, and then moved into
            // place, so a watcher of the sync root never sees it as a regular item.
            string creating = exists ? path : System.IO.Path.Combine(System.IO.Path.GetTempPath(), ".placeholder-" + Guid.NewGuid().ToString("N"));
            if (folder)
            {
                Directory.CreateDirectory(creating);
            }
            else if (!exists)
            {
                new FileStream(creating, FileMode.CreateNew).Dispose();
            }
            PlaceholderEntry entry = FileSystemState.Get(creating, true);
            entry.IsPlaceholder = true;
            entry.Identity = Copy(info.FileIdentity, info.FileIdentityLength);
            entry.InSync = (info.Flags & PlaceholderCreateFlags.MarkInSync) != 0;
            entry.SyncRootFileId = FileSystemState.Get(basePath, false)?.SyncRootFileId ?? 0;
            // A new file placeholder holds no content yet; a new folder is not listed yet.
            entry.Offline = true;
            if (!folder && !exists)
            {
                using (FileStream stream = new FileStream(creating, FileMode.Open, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                {
                    stream.SetLength(info.FsMetadata.FileSize);
                }
            }
            FileApi.ApplyBasicInfo(creating, info.FsMetadata.BasicInfo);
            entry.Written = FileSystemState.Written(creating);
            if (!exists)
            {
                if (folder) Directory.Move(creating, path); else File.Move(creating, path);
            }
        }

        internal static byte[] Copy(IntPtr data, uint length)
        {
            byte[] bytes = new byte[length];
            if (length > 0 && data != IntPtr.Zero) Marshal.Copy(data, bytes, 0, (int)length);
            return bytes;
        }
    }

    /// <summary>NTSTATUS values passed back to the OS.</summary>
    internal enum NativeStatus
    {
        STATUS_SUCCESS = 0
    }
}

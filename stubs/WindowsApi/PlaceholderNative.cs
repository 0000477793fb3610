// Stand-in for the native placeholder calls the engine makes without throwing
// (CfGetPlaceholderInfo, GetFileInformationByHandleEx + CfGetPlaceholderStateFromFileInfo,
// CfUpdatePlaceholder) and the "sync problem" error status store. The README names this stand-in.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using App.Reflection;
using GalsaZa.FileSystem.Windows;
using Handles;
using NativePointer = Native.NativePointer;
using WindowsApi;

namespace App.Interop
{
    internal static class PlaceholderNative
    {
        internal static ErrorInfo GetPlaceholderInfo(NativeHandle handle, out CldApi.CF_PLACEHOLDER_BASIC_INFO info)
        {
            info = default;
            string path = FileSystemState.PathOf((IntPtr)handle);
            if (path == null) return FileSystemState.Fail(FileSystemState.ErrorInvalidHandle);
            PlaceholderEntry entry = FileSystemState.Get(path, false);
            if (entry == null) return FileSystemState.Fail(FileSystemState.ErrorFileNotFound);
            if (!entry.IsPlaceholder) return FileSystemState.Fail(FileSystemState.ErrorNotACloudFile);
            info.InSyncState = entry.InSync ? CldApi.InSyncState.InSync : CldApi.InSyncState.NotInSync;
            info.FileIdentity = entry.Identity;
            info.FileIdentityLength = (uint)entry.Identity.Length;
            info.SyncRootFileId = entry.SyncRootFileId;
            return FileSystemState.Ok();
        }

        /// <summary>CfGetPlaceholderInfo(CF_PLACEHOLDER_INFO_STANDARD): a file changed locally counts as all modified.</summary>
        internal static ErrorInfo GetStandardInfo(Microsoft.Win32.SafeHandles.SafeFileHandle handle, out FileDataSizeInfo info)
        {
            info = default;
            ErrorInfo hr = GetPlaceholderInfo(handle, out CldApi.CF_PLACEHOLDER_BASIC_INFO basic);
            if (hr.Failed()) return hr;
            string path = FileSystemState.PathOf(handle.DangerousGetHandle());
            long length = File.Exists(path) ? new FileInfo(path).Length : 0;
            PlaceholderEntry entry = FileSystemState.Get(path, false);
            info.OnDiskDataSize = entry.Offline ? 0 : length;
            info.ValidatedDataSize = basic.InSyncState == CldApi.InSyncState.InSync ? info.OnDiskDataSize : 0;
            info.ModifiedDataSize = entry.Modified ? info.OnDiskDataSize : 0;
            return hr;
        }

        public static bool TryGetPlaceholderInfo(NativeHandle handle, out CldApi.CF_PLACEHOLDER_BASIC_INFO info, out ErrorInfo hr)
        {
            hr = GetPlaceholderInfo(handle, out info);
            return hr.Succeeded();
        }

        public static bool TryGetFileInformation(NativeHandle handle, FileApi.FileInfoClass infoClass, out FileApi.FILE_ATTRIBUTE_TAG_INFO info, out ErrorInfo hr)
        {
            info = default;
            string path = FileSystemState.PathOf((IntPtr)handle);
            if (path == null || (!File.Exists(path) && !Directory.Exists(path)))
            {
                hr = FileSystemState.Fail(FileSystemState.ErrorInvalidHandle);
                return false;
            }
            info.FileAttributes = (uint)File.GetAttributes(path);
            PlaceholderEntry entry = FileSystemState.Get(path, false);
            if (entry.IsPlaceholder)
            {
                info.ReparseTag = FileApi.CloudReparseTag;
                if (entry.InSync) info.FileAttributes |= FileApi.InSyncTagBit;
            }
            hr = FileSystemState.Ok();
            return true;
        }

        /// <summary>CfGetPlaceholderStateFromFileInfo.</summary>
        public static PlaceholderState GetPlaceholderState(IntPtr info, FileApi.FileInfoClass infoClass)
        {
            FileApi.FILE_ATTRIBUTE_TAG_INFO tagInfo = Marshal.PtrToStructure<FileApi.FILE_ATTRIBUTE_TAG_INFO>(info);
            if (tagInfo.ReparseTag != FileApi.CloudReparseTag)
            {
                return PlaceholderState.NoStates;
            }
            PlaceholderState state = PlaceholderState.Placeholder;
            if ((tagInfo.FileAttributes & FileApi.InSyncTagBit) != 0) state |= PlaceholderState.InSync;
            return state;
        }

        /// <summary>CfUpdatePlaceholder: replaces the identity and sets or clears in-sync.</summary>
        public static ErrorInfo UpdatePlaceholder(NativeHandle handle, IntPtr metadata, IntPtr identity, uint identityLength, object dehydrateRanges, uint dehydrateRangeCount, CldApi.PlaceholderFlags flags, ref long usn, IntPtr overlapped)
        {
            string path = FileSystemState.PathOf((IntPtr)handle);
            if (path == null) return FileSystemState.Fail(FileSystemState.ErrorInvalidHandle);
            PlaceholderEntry entry = FileSystemState.Get(path, false);
            if (entry == null) return FileSystemState.Fail(FileSystemState.ErrorFileNotFound);
            if (!entry.IsPlaceholder) return FileSystemState.Fail(FileSystemState.ErrorNotACloudFile);
            if (identity != IntPtr.Zero) entry.Identity = CldApi.Copy(identity, identityLength);
            if ((flags & CldApi.PlaceholderFlags.MarkInSync) != 0) entry.InSync = true;
            if ((flags & CldApi.PlaceholderFlags.ClearInSync) != 0) entry.InSync = false;
            usn = FileSystemState.GetUsn(path);
            return FileSystemState.Ok();
        }
    }

    /// <summary>The Explorer "sync problem" status of items, per file.</summary>
    internal static class ErrorStatusNative
    {
        public static bool TryGetErrorStatus(string path, out bool status, out ErrorInfo hr)
        {
            PlaceholderEntry entry = FileSystemState.Get(path, false);
            status = entry != null && entry.ErrorStatus;
            hr = entry == null ? FileSystemState.Fail(FileSystemState.ErrorFileNotFound) : FileSystemState.Ok();
            return entry != null;
        }

        public static bool TrySetErrorStatus(string path, bool status, out ErrorInfo hr)
        {
            PlaceholderEntry entry = FileSystemState.Get(path, true);
            if (entry == null)
            {
                hr = FileSystemState.Fail(FileSystemState.ErrorFileNotFound);
                return false;
            }
            entry.ErrorStatus = status;
            hr = FileSystemState.Ok();
            return true;
        }
    }
}

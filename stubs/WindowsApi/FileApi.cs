// Stand-in for the kernel32 file API wrappers (CreateFileW, GetFileInformationByHandleEx, file
// times) and the shell (SHChangeNotify, ShellExecuteExW). The README names this stand-in.
using System;
using System.IO;
using System.Runtime.InteropServices;
using App.Interop;
using Handles;
using Microsoft.Win32.SafeHandles;

namespace App.Reflection
{
    /// <summary>File attributes and CreateFile flags in one enum, as the callers combine them.</summary>
    [Flags]
    internal enum CreateOptions : uint
    {
        ReadOnly = 0x1,
        Hidden = 0x2,
        Directory = 0x10,
        Normal = 0x80,
        Offline = 0x1000,
        BackupSemantics = 0x02000000,
    }

    /// <summary>The root folder of a volume, as CreateFile takes it.</summary>
    internal struct DriveRoot
    {
        public readonly string Path;

        private DriveRoot(string path) => Path = path;

        public static explicit operator DriveRoot(string path) => new DriveRoot(path);
    }

    internal static class FileApi
    {
        [Flags]
        public enum AccessSettings : uint
        {
            ReadAttributes = 0x80,
            WriteAttributes = 0x100,
            WriteData = 0x2,
            WritePlaceholder = 0x4,
            WriteInSyncState = 0x8,
            Read = 0x1,
            Write = 0x40000000,
            GenericRead = 0x80000000,
            GenericWrite = 0x20000000,
        }

        public enum FileInfoClass { BasicInfo = 0, AttributeTagInfo = 9 }

        /// <summary>FILE_ATTRIBUTE_TAG_INFO.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct FILE_ATTRIBUTE_TAG_INFO
        {
            public uint FileAttributes;
            public uint ReparseTag;
        }

        /// <summary>FILE_BASIC_INFO.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct BasicFileInfo
        {
            public long CreationTime;
            public long LastAccessTime;
            public long LastWriteTime;
            public long ChangeTime;
            public CreateOptions FileAttributes;
        }

        /// <summary>Reparse tag of a cloud placeholder (IO_REPARSE_TAG_CLOUD).</summary>
        internal const uint CloudReparseTag = 0x9000001A;

        /// <summary>Bit the stand-in sets in FileAttributes of the tag info for an in-sync placeholder.</summary>
        internal const uint InSyncTagBit = 0x80000000;

        internal static bool HasWriteAccess(AccessSettings access)
            => (access & (AccessSettings.Write | AccessSettings.GenericWrite | AccessSettings.WriteData)) != 0;

        /// <summary>CreateFileW on a volume root (opened with backup semantics).</summary>
        public static SafeFileHandle CreateFile(DriveRoot root, AccessSettings access, FileShare share, object securityAttributes, FileMode mode, CreateOptions options, IntPtr template)
            => FileSystemState.Open(root.Path, HasWriteAccess(access), mode, share);

        /// <summary>GetFileInformationByHandleEx(FileAttributeTagInfo).</summary>
        public static T GetFileInformation<T>(NativeHandle handle, FileInfoClass infoClass) where T : struct
        {
            PlaceholderNative.TryGetFileInformation(handle, infoClass, out FILE_ATTRIBUTE_TAG_INFO info, out _);
            return (T)(object)info;
        }

        internal static void ApplyBasicInfo(string path, BasicFileInfo info)
        {
            bool folder = Directory.Exists(path);
            if (info.CreationTime != 0)
            {
                if (folder) Directory.SetCreationTimeUtc(path, DateTime.FromFileTimeUtc(info.CreationTime)); else File.SetCreationTimeUtc(path, DateTime.FromFileTimeUtc(info.CreationTime));
            }
            if (info.LastWriteTime != 0)
            {
                if (folder) Directory.SetLastWriteTimeUtc(path, DateTime.FromFileTimeUtc(info.LastWriteTime)); else File.SetLastWriteTimeUtc(path, DateTime.FromFileTimeUtc(info.LastWriteTime));
            }
            if (info.LastAccessTime != 0)
            {
                if (folder) Directory.SetLastAccessTimeUtc(path, DateTime.FromFileTimeUtc(info.LastAccessTime)); else File.SetLastAccessTimeUtc(path, DateTime.FromFileTimeUtc(info.LastAccessTime));
            }
        }
    }

    internal enum ShellChangeEvents : uint { UpdateItem = 0x2000, UpdateDir = 0x1000 }

    [Flags]
    internal enum ShellChangeFlags : uint { Path = 0x5 }

    /// <summary>SHELLEXECUTEINFOW.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct ShellExecuteInfo
    {
        public int cbSize;
        public uint fMask;
        public IntPtr hwnd;
        public string lpVerb;
        public string lpFile;
        public string lpParameters;
        public string lpDirectory;
        public int nShow;
        public IntPtr hProcess;
    }

    /// <summary>shell32: change notifications and verbs.</summary>
    internal static class ShellExecute
    {
        /// <summary>The shell verbs that were run, most recent last (what Explorer would have done).</summary>
        internal static readonly System.Collections.Concurrent.ConcurrentQueue<ShellExecuteInfo> Executed = new System.Collections.Concurrent.ConcurrentQueue<ShellExecuteInfo>();

        /// <summary>SHChangeNotify: Explorer refreshes its view; nothing to refresh here.</summary>
        public static void NotifyChange(ShellChangeEvents changeEvent, ShellChangeFlags flags, string path, string path2)
        {
        }

        /// <summary>ShellExecuteExW: records the verb; there is no shell to run it.</summary>
        public static bool ShellExecuteEx(ref ShellExecuteInfo info)
        {
            Executed.Enqueue(info);
            return info.lpFile != null && (File.Exists(info.lpFile) || Directory.Exists(info.lpFile));
        }
    }
}

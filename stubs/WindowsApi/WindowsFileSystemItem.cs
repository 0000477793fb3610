// Stand-in for the engine's wrappers of the Windows file API: opening handles (CreateFileW),
// attributes, usn and size reads, file ids and id-to-path resolution (OpenFileById) and
// hydration of a folder. The README names this stand-in.
using System;
using System.IO;
using System.Threading.Tasks;
using App.Interop;
using App.Reflection;
using GalsaZa.FileSystem;
using Microsoft.Win32.SafeHandles;
using WindowsApi;

namespace GalsaZa.FileSystem.Windows
{
    /// <summary>An open file or folder.</summary>
    internal sealed class WindowsFileSystemItem : IDisposable
    {
        private readonly string path;

        public SafeFileHandle SafeHandle { get; }

        private WindowsFileSystemItem(string path, SafeFileHandle handle)
        {
            this.path = path;
            SafeHandle = handle;
        }

        /// <summary>Opens a file or folder; throws on failure.</summary>
        public static WindowsFileSystemItem OpenFile(string path, FileApi.AccessSettings access, FileMode mode, FileShare share)
        {
            return new WindowsFileSystemItem(path, FileSystemState.Open(path, FileApi.HasWriteAccess(access), mode, share));
        }

        /// <summary>Opens a file or folder; returns an invalid handle and the error on failure.</summary>
        public static SafeFileHandle OpenHandle(string path, FileApi.AccessSettings access, FileMode mode, FileShare share, out ErrorInfo hr)
        {
            if (TryOpenHandle(path, access, mode, share, out SafeFileHandle handle))
            {
                hr = FileSystemState.Ok();
                return handle;
            }
            hr = Win32Error.GetLastError().ToErrorInfo();
            return new SafeFileHandle(new IntPtr(-1), false);
        }

        public static bool TryOpenHandle(string path, FileApi.AccessSettings access, FileMode mode, FileShare share, out SafeFileHandle handle)
        {
            handle = null;
            try
            {
                handle = FileSystemState.Open(path, FileApi.HasWriteAccess(access), mode, share);
                Win32Error.Set(0);
                return true;
            }
            catch (FileNotFoundException)
            {
                FileSystemState.Fail(FileSystemState.ErrorFileNotFound);
            }
            catch (DirectoryNotFoundException)
            {
                FileSystemState.Fail(3);
            }
            catch (UnauthorizedAccessException)
            {
                FileSystemState.Fail(FileSystemState.ErrorAccessDenied);
            }
            catch (IOException)
            {
                FileSystemState.Fail(32); // ERROR_SHARING_VIOLATION
            }
            return false;
        }

        public static bool TryGetAttributes(string path, out FileAttributes? attributes)
        {
            attributes = null;
            if (!File.Exists(path) && !Directory.Exists(path)) return false;
            attributes = File.GetAttributes(path);
            // Windows keeps the pin state and whether the content is on the disk in the attributes.
            PlaceholderEntry entry = FileSystemState.Get(path, false);
            if (entry.IsPlaceholder && entry.Offline) attributes |= FileAttributes.Offline;
            if (entry.Pinned == true) attributes |= (FileAttributes)0x80000;
            if (entry.Pinned == false) attributes |= (FileAttributes)0x100000;
            return true;
        }

        public async Task<long> GetUsnAsync() => FileSystemState.GetUsn(path);

        public static async Task<(bool, long?, ErrorInfo)> TryGetUsnAsync(string path)
        {
            if (!File.Exists(path) && !Directory.Exists(path))
            {
                return (false, null, FileSystemState.Fail(FileSystemState.ErrorFileNotFound));
            }
            return (true, FileSystemState.GetUsn(path), FileSystemState.Ok());
        }

        /// <summary>The size of the file behind a handle.</summary>
        public static async Task<(bool, long?)> GetFileSizeAsync(SafeFileHandle handle)
        {
            string path = FileSystemState.PathOf(handle.DangerousGetHandle());
            if (path == null || !File.Exists(path)) return (false, null);
            return (true, new FileInfo(path).Length);
        }

        public void Dispose() => SafeHandle.Dispose();
    }

    /// <summary>CF_PLACEHOLDER_STANDARD_INFO: the data sizes of a placeholder file.</summary>
    internal struct FileDataSizeInfo
    {
        public long OnDiskDataSize;
        public long ValidatedDataSize;
        /// <summary>Bytes changed locally and not yet sent.</summary>
        public long ModifiedDataSize;
    }

    /// <summary>CF_PROCESS_INFO: the process that caused a callback.</summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    internal struct ProcessInfo
    {
        public uint StructSize;
        public uint ProcessId;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
        public string ImagePath;
    }

    /// <summary>File ids (the id a file keeps across renames) and id-to-path resolution.</summary>
    internal static class ParentIdResolver
    {
        public static ulong GetFileId(string path)
        {
            return FileSystemState.GetFileId(path) ?? throw new FileNotFoundException(null, path);
        }

        public static bool TryGetFileId(string path, out ulong? id, out ErrorInfo hr)
        {
            id = FileSystemState.GetFileId(path);
            hr = id == null ? FileSystemState.Fail(FileSystemState.ErrorFileNotFound) : FileSystemState.Ok();
            return id != null;
        }

        public static bool TryGetFileId(string path, out ulong? id) => TryGetFileId(path, out id, out _);

        public static bool TryGetFileId(SafeFileHandle handle, out ulong? id, out ErrorInfo hr)
        {
            return TryGetFileId(FileSystemState.PathOf(handle.DangerousGetHandle()), out id, out hr);
        }

        /// <summary>The current path of a file id on the volume of the given handle.</summary>
        public static bool TryGetPathById(SafeFileHandle volumeHandle, ulong id, out string path)
        {
            string volume = FileSystemState.PathOf(volumeHandle.DangerousGetHandle());
            // The whole volume is not searched: only paths this process has seen are known.
            path = FileSystemState.FindPath(id, volume == Path.GetPathRoot(volume) ? null : volume);
            return path != null;
        }

        public static string ToFullPath(string relativePath, string root) => Path.GetFullPath(Path.Combine(root, relativePath));
    }

    /// <summary>Brings the content of an item onto the disk (what opening a file does on Windows).</summary>
    internal static class DirectoryHydrator
    {
        public static void EnsureHydrated(string path) => CloudFilesHost.Hydrate(path);
    }
}

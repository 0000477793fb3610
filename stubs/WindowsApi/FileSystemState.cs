// Stand-in for what Windows keeps per file for the Cloud Files API (placeholder flag, in-sync
// state, identity blob, pin, error status, sync root, usn) and for file ids and handles.
// The state lives in memory, keyed by the file's id (its inode and birth time), so it follows a
// file across renames as Windows does. The README names this stand-in.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using WindowsApi;

namespace App.Interop
{
    /// <summary>Cloud Files state of one file or folder.</summary>
    internal class PlaceholderEntry
    {
        public bool IsPlaceholder;
        private bool inSync;
        /// <summary>In sync with the remote item; marking it in sync also ends <see cref="Modified"/>.</summary>
        public bool InSync { get => inSync; set { inSync = value; Modified &= !value; } }
        /// <summary>The content was changed locally since the file was last in sync.</summary>
        public bool Modified;
        public byte[] Identity = Array.Empty<byte>();
        public ulong SyncRootFileId;
        public bool ErrorStatus;
        /// <summary>The content (file) or the children (folder) are not on the disk.</summary>
        public bool Offline;
        /// <summary>Pinned (always keep on the disk) or unpinned (free when possible); null when neither.</summary>
        public bool? Pinned;
        /// <summary>The file's last write time and length when it was last marked in sync or written by the OS itself.</summary>
        public (long, long) Written;
    }

    /// <summary>The per-file state table, file ids and open handles of the stand-in.</summary>
    internal static class FileSystemState
    {
        internal const int ErrorFileNotFound = 2;
        internal const int ErrorAccessDenied = 5;
        internal const int ErrorInvalidHandle = 6;
        internal const int ErrorNotACloudFile = 376;

        private static readonly ConcurrentDictionary<ulong, PlaceholderEntry> entries = new ConcurrentDictionary<ulong, PlaceholderEntry>();
        private static readonly ConcurrentDictionary<ulong, string> lastKnownPaths = new ConcurrentDictionary<ulong, string>();
        private static readonly ConcurrentDictionary<IntPtr, string> handlePaths = new ConcurrentDictionary<IntPtr, string>();
        private static long nextFolderHandle = 0x40000000;

        [DllImport("libc", EntryPoint = "statx", SetLastError = true, CharSet = CharSet.Ansi)]
        private static extern int StatX(int directory, string path, int flags, uint mask, byte[] buffer);

        /// <summary>
        /// A file id as NTFS makes one: the inode in the low 48 bits and, in the high 16 bits, a
        /// sequence taken from the birth time, so an inode reused by a new file gives a new id and
        /// the state of a deleted file is not taken over. Null when the path cannot be read.
        /// </summary>
        private static ulong? ReadId(string path)
        {
            byte[] buffer = new byte[256];
            // AT_FDCWD, STATX_INO | STATX_BTIME; stx_mask at 0, stx_ino at 32, stx_btime at 80.
            if (StatX(-100, path, 0, 0x100 | 0x800, buffer) != 0) return null;
            ulong inode = BitConverter.ToUInt64(buffer, 32);
            bool hasBirthTime = (BitConverter.ToUInt32(buffer, 0) & 0x800) != 0;
            ulong sequence = hasBirthTime ? (ulong)(BitConverter.ToInt64(buffer, 80) * 1000000007L + BitConverter.ToUInt32(buffer, 88)) % 0xFFFF + 1 : 0;
            return (inode & 0xFFFFFFFFFFFF) | (sequence << 48);
        }

        /// <summary>The file id of a path (see <see cref="ReadId"/>), or null when the path does not exist.</summary>
        internal static ulong? GetFileId(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            path = Normalize(path);
            if (!File.Exists(path) && !Directory.Exists(path)) return null;
            ulong id = ReadId(path) ?? (ulong)StringComparer.Ordinal.GetHashCode(path) & 0x7FFFFFFF;
            lastKnownPaths[id] = path;
            return id;
        }

        /// <summary>Finds the current path of a file id below a root folder.</summary>
        internal static string FindPath(ulong id, string root)
        {
            if (lastKnownPaths.TryGetValue(id, out string known) && ReadId(known) == id)
            {
                return known;
            }
            if (root != null && Directory.Exists(root))
            {
                if (GetFileId(root) == id) return Normalize(root);
                foreach (string entry in Directory.EnumerateFileSystemEntries(root, "*", SearchOption.AllDirectories))
                {
                    if (GetFileId(entry) == id) return entry;
                }
            }
            return null;
        }

        internal static string Normalize(string path)
        {
            string full = Path.GetFullPath(path);
            return full.Length > 1 ? full.TrimEnd(Path.DirectorySeparatorChar) : full;
        }

        /// <summary>The state of a path; null when the path does not exist.</summary>
        internal static PlaceholderEntry Get(string path, bool create)
        {
            ulong? id = GetFileId(path);
            if (id == null) return null;
            PlaceholderEntry entry = create ? entries.GetOrAdd(id.Value, _ => new PlaceholderEntry()) : entries.TryGetValue(id.Value, out PlaceholderEntry known) ? known : new PlaceholderEntry();
            // Windows takes a placeholder out of sync on any write to its file, as WriteFileAsync does:
            // an in-sync file whose last write time or length changed since was written. The
            // stand-in's own writes (placeholder content fetched, dropped or resized) hold the lock.
            lock (entry)
            {
                (long, long) written = Written(path);
                if (entry.IsPlaceholder && entry.InSync && written != entry.Written)
                {
                    entry.InSync = false;
                    entry.Modified = true;
                    entry.Offline = false;
                }
                entry.Written = written;
            }
            return entry;
        }

        /// <summary>The last write time and length of a file, which any write changes; default for a folder.</summary>
        internal static (long, long) Written(string path) => File.Exists(path) ? (GetUsn(path), new FileInfo(path).Length) : default;

        /// <summary>Forgets the state of a path (the file became a regular file again).</summary>
        internal static void Remove(string path)
        {
            ulong? id = GetFileId(path);
            if (id != null) entries.TryRemove(id.Value, out _);
        }

        /// <summary>Opens a handle to a file or folder and remembers its path.</summary>
        internal static SafeFileHandle Open(string path, bool write, FileMode mode, FileShare share)
        {
            string full = Normalize(path);
            SafeFileHandle handle;
            if (Directory.Exists(full))
            {
                // Folders get a handle value of their own; they are never read as streams.
                handle = new SafeFileHandle((IntPtr)Interlocked.Increment(ref nextFolderHandle), false);
            }
            else
            {
                handle = File.OpenHandle(full, mode, write ? FileAccess.ReadWrite : FileAccess.Read, share);
            }
            handlePaths[handle.DangerousGetHandle()] = full;
            return handle;
        }

        /// <summary>The path a handle was opened for.</summary>
        internal static string PathOf(IntPtr handle)
        {
            return handlePaths.TryGetValue(handle, out string path) ? path : null;
        }

        /// <summary>Sets the thread's last error and returns it as an HRESULT.</summary>
        internal static ErrorInfo Fail(int win32Error)
        {
            Win32Error.Set(win32Error);
            return ErrorInfo.FromWin32(win32Error);
        }

        internal static ErrorInfo Ok()
        {
            Win32Error.Set(0);
            return (ErrorInfo)0;
        }

        /// <summary>Windows' update sequence number stands in as the last write time.</summary>
        internal static long GetUsn(string path)
        {
            return File.Exists(path) ? File.GetLastWriteTimeUtc(path).Ticks : Directory.GetLastWriteTimeUtc(path).Ticks;
        }
    }
}

// Stand-in for Windows' own side of the Cloud Files API: the table of connected sync roots and
// the requests Windows raises towards their engines when a user (Explorer, an application) opens
// a folder, reads a file, deletes or renames an item. Examples and tests play the user's part
// through this class. The README names this stand-in.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using App.Reflection;

namespace App.Interop
{
    /// <summary>Raises the requests of the operating system towards connected engines.</summary>
    public static partial class CloudFilesHost
    {
        private class Connection
        {
            public string Root;
            public CldApi.CF_CALLBACK_REGISTRATION[] Callbacks;
        }

        private static readonly ConcurrentDictionary<long, Connection> connections = new ConcurrentDictionary<long, Connection>();
        private static long nextKey = 0;

        internal static long Connect(string root, CldApi.CF_CALLBACK_REGISTRATION[] callbacks)
        {
            long key = System.Threading.Interlocked.Increment(ref nextKey);
            connections[key] = new Connection { Root = root, Callbacks = callbacks };
            return key;
        }

        internal static void Disconnect(long key) => connections.TryRemove(key, out _);

        /// <summary>
        /// Opens a folder as Explorer does: a placeholder folder of a connected sync root whose
        /// children are not listed yet is first listed by its engine. Returns the folder's entries.
        /// </summary>
        public static async Task<string[]> OpenFolderAsync(string path)
        {
            await HydrateAsync(path);
            return Directory.GetFileSystemEntries(path);
        }

        /// <summary>Reads a file as an application does: the content of a placeholder not on the disk is fetched first.</summary>
        public static async Task<byte[]> ReadFileAsync(string path)
        {
            await HydrateAsync(path);
            return await File.ReadAllBytesAsync(path);
        }

        /// <summary>Deletes an item as Explorer does: the engine is asked first; returns false when it refused.</summary>
        public static async Task<bool> DeleteAsync(string path)
        {
            CldApi.RequestData request = await RaiseAsync(CldApi.CF_CALLBACK_TYPE.NotifyDelete, path, null);
            if (request != null && request.CompletionStatus != NativeStatus.STATUS_SUCCESS) return false;
            if (Directory.Exists(path)) Directory.Delete(path, true); else File.Delete(path);
            return true;
        }

        /// <summary>
        /// Renames or moves an item as Explorer does: the engine is asked first; returns false when it
        /// refused. A moved placeholder is not in sync until its engine, told of the completed move,
        /// has moved the remote item.
        /// </summary>
        public static async Task<bool> RenameAsync(string path, string targetPath)
        {
            CldApi.RequestData request = await RaiseAsync(CldApi.CF_CALLBACK_TYPE.NotifyRename, path, targetPath);
            if (request != null && request.CompletionStatus != NativeStatus.STATUS_SUCCESS) return false;
            if (Directory.Exists(path)) Directory.Move(path, targetPath); else File.Move(path, targetPath);
            PlaceholderEntry entry = FileSystemState.Get(targetPath, false);
            if (entry != null && entry.IsPlaceholder)
            {
                entry.InSync = false;
                await RaiseAsync(CldApi.CF_CALLBACK_TYPE.NotifyRenameCompletion, targetPath, null);
            }
            return true;
        }

        /// <summary>
        /// Raises a request for an item towards the engine connected to the sync root that holds
        /// it, and waits until the engine has answered. Null when no engine takes the request.
        /// </summary>
        private static async Task<CldApi.RequestData> RaiseAsync(CldApi.CF_CALLBACK_TYPE type, string path, string targetPath, IntPtr processInfo = default)
        {
            string full = FileSystemState.Normalize(path);
            Connection connection = connections.Values
                .Where(c => full == c.Root || full.StartsWith(c.Root + Path.DirectorySeparatorChar))
                .OrderByDescending(c => c.Root.Length)
                .FirstOrDefault();
            CldApi.CF_CALLBACK callback = connection?.Callbacks.FirstOrDefault(c => c.Type == type).Callback;
            if (callback == null) return null;
            CldApi.RequestData request = new CldApi.RequestData
            {
                Path = full,
                TargetPath = targetPath == null ? null : FileSystemState.Normalize(targetPath),
                FileIdentity = FileSystemState.Get(full, false)?.Identity,
                ProcessInfo = processInfo,
            };
            await callback(request);
            return request;
        }
    }
}

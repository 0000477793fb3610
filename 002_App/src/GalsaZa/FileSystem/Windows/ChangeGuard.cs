using System.IO;

namespace GalsaZa.FileSystem.Windows
{
    /// <summary>Local state of an item that decides whether it may be locked, unlocked or replaced.</summary>
    internal static class ChangeGuard
    {
        public static bool IsFile(string path) => File.Exists(path);

        public static bool TryIsFile(string path, out bool? isFile)
        {
            isFile = File.Exists(path) ? true : Directory.Exists(path) ? false : (bool?)null;
            return isFile != null;
        }

        public static FileSystemInfo GetFileSystemInfo(string path)
        {
            if (File.Exists(path)) return new FileInfo(path);
            if (Directory.Exists(path)) return new DirectoryInfo(path);
            return null;
        }

        /// <summary>Whether a file is open elsewhere, so that it cannot be opened exclusively.</summary>
        public static bool HasConflict(string path, ILogger logger, IOperationContext operationContext)
        {
            if (!File.Exists(path)) return false;
            try
            {
                using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
        }

        /// <summary>Whether an item has local changes not yet sent (a placeholder that is not in sync).</summary>
        public static bool HasChanges(string path, ILogger logger, IOperationContext operationContext)
        {
            return PlaceholderItem.TryGetInSyncByPath(path, out bool? inSync, out _) && inSync == false;
        }
    }
}

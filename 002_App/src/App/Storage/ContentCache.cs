using System;
using System.Collections.Concurrent;
using System.IO;
using Microsoft.Win32.SafeHandles;
using App.Reflection;
using FileSystemCache;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;
using Localization;


namespace App.Storage
{
    /// <summary>
    /// Keeps item content in files under the marker folder of the entry cache, one file per key,
    /// named by the key bytes in hex.
    /// </summary>
    internal class ContentCache
    {
        readonly EntryCache storage;

        /// <summary>
        /// One lock per file id, so two writes for the same item never run at once while writes for
        /// different items proceed in parallel.
        /// </summary>
        private readonly ConcurrentDictionary<ulong, FolderLock<ulong>> locks = new ConcurrentDictionary<ulong, FolderLock<ulong>>();

        internal ContentCache(EntryCache storage)
        {
            this.storage = storage;
        }

        internal OperationResult WriteContent(ItemIdentity item, byte[]? indexBytes)
        {
            // Starts as a failed result; only the success path below replaces the status. A write
            // with no key has no file to name, and ends with that result.
            OperationResult result = new OperationResult(OperationStatus.Failed, 0, null, null, null);
            if (indexBytes == null)
                return result;
            string fileLocal = GetFilePath(indexBytes);
            // The lock is taken after the path is built, so the cache folder is created even when
            // the lock cannot be entered.
            using (FolderLock<ulong> itemLock = DictionaryHelper.GetLock(locks, item.Id))
            {
                // A busy item is reported as failed at once rather than waited on, so the caller
                // must retry.
                if (!itemLock.TryEnter())
                    return result.SetFailed(OperationStatus.Conflict, StringTable.DecodedText28());

                // FileMode.Create truncates any earlier content.
                using (FileStream file = new FileStream(fileLocal, FileMode.Create, FileAccess.Write))
                {
                    if (indexBytes != null)
                    {
                        item.CopyContentTo(file);
                    }
                }
            }

            return result.SetSucess(1, null);
        }

        /// <summary>
        /// Resolves the path of a cached item on this drive.
        /// </summary>
        /// <param name="fileSystem">Engine whose drive is searched.</param>
        /// <param name="indexBytes">Key of the cached item.</param>
        /// <param name="virtualPath">Resolved path.</param>
        /// <returns>True if the path was resolved and belongs to this file system.</returns>
        internal bool ResolvePathOnDrive(EngineWindows fileSystem, byte[]? indexBytes, out string? virtualPath)
        {
            // Cleared first so every false return leaves the out value null.
            virtualPath = null;
            if (!GetVersionsetInfo(indexBytes, out ItemIdentity versionsetInfo))
                return false;

            // Ids are resolved against the volume root, so only the drive part of the engine path
            // matters.
            string? driveRoot = Path.GetPathRoot(fileSystem.Path);
            using (SafeFileHandle driveRootHandle = FileApi.CreateFile((DriveRoot)driveRoot!, FileApi.AccessSettings.ReadAttributes, FileShare.Delete | FileShare.Read | FileShare.Write, null, FileMode.Open, CreateOptions.BackupSemantics, IntPtr.Zero))
            {
                // A file id of zero means the item has no id of its own; the lookup falls back to
                // the parent below.
                if (versionsetInfo.Id != 0)
                {
                    if (ParentIdResolver.TryGetPathById(driveRootHandle, versionsetInfo.Id, out virtualPath))
                    {
                        return fileSystem.IsThisDrivePath(virtualPath); // Verify that the resolved path belongs to this file system. 
                    }
                }

                // Only files fall back to parent id plus name; a folder without its own id is not
                // resolved.
                if (versionsetInfo.Type == FileSystemItemType.File)
                {
                    if (versionsetInfo.ParentId != 0)
                    {
                        if (ParentIdResolver.TryGetPathById(driveRootHandle, versionsetInfo.ParentId, out string? parentMappingPath))
                        {
                            // Works only while the item keeps its stored name inside the resolved
                            // parent.
                            virtualPath = Path.Combine(parentMappingPath!, versionsetInfo.Name!);
                            return fileSystem.IsThisDrivePath(virtualPath); // Verify that the resolved path belongs to this file system. 
                        }
                    }
                }

                // Also reached when an id lookup fails, so the out value may hold a path that was
                // resolved but not accepted.
                return false;
            }
        }

        /// <summary>
        /// Reads the record stored for a key; no key, or a missing or unopenable cache file, gives
        /// false rather than an exception.
        /// </summary>
        bool GetVersionsetInfo(byte[]? indexBytes, out ItemIdentity? versionsetInfo)
        {
            versionsetInfo = null;
            if (indexBytes == null)
                return false;
            string fileLocal = GetFilePath(indexBytes);
            using (SafeFileHandle fileHandle = WindowsFileSystemItem.OpenHandle(fileLocal, FileApi.AccessSettings.GenericRead, FileMode.Open, FileShare.Delete | FileShare.Read | FileShare.Write, out _))
            {
                if (fileHandle.IsInvalid)
                    return false;

                using (FileStream file = new FileStream(fileHandle, FileAccess.Read))
                {
                    versionsetInfo = ItemIdentity.ReadFrom(file);
                    return true;
                }

            }
        }

        /// <summary>
        /// Turns the key into a file name, two characters per byte; for example bytes 0x0A, 0xFF
        /// give a four character name.
        /// </summary>
        private static string ToHexString(byte[]? bytes)
        {
            if (bytes == null)
                return null;
            System.Text.StringBuilder hex = new System.Text.StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                hex.AppendFormat(StringTable.DecodedText29(), b);
            return hex.ToString();
        }

        /// <summary>
        /// Creates the cache folder on every call, so callers never need to check that it exists.
        /// </summary>
        private string GetFilePath(byte[]? indexBytes)
        {
            Directory.CreateDirectory(storage.GetMarkerFilePath);
            string filename = ToHexString(indexBytes)!;
            return Path.Combine(storage.GetMarkerFilePath, filename);
        }
    }
}

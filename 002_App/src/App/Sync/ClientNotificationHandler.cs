using System;
using System.IO;
using System.Runtime.InteropServices;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;
using App.Storage;
using App.Reflection;
using FileSystemCache;
using Localization;

namespace App.Sync
{
    /// <summary>
    /// Handles client notifications for a single file system item.
    /// </summary>
    internal partial class ClientNotificationHandler : ClientNotificationBase, IClientNotifications
    {
        private const FileAttributes FileAttributePinned = (FileAttributes)0x80000;
        private const FileAttributes FileAttributeUnpinned = (FileAttributes)0x100000;

        private const int SW_SHOWNORMAL = 1;
        private const int SW_MINIMIZE = 6;
        private const uint SEE_MASK_INVOKEIDLIST = 0x0000000C;
        private const uint SEE_MASK_NOCLOSEPROCESS = 0x00000040;

        private readonly string itemPath;
        private IFileSystemItem fileSystemItem;
        private readonly EngineWindows engine;
        private readonly ILogger logger;
        private RemoteItemInfo placeholder = null;

        /// <summary>
        /// Initializes an instance of the <see cref="ClientNotificationHandler"/> class.
        /// </summary>
        /// <param name="path">Full path to the placeholder item that is being created or modified.</param>
        /// <param name="engine">An instance of the <see cref="EngineWindows"/> object.</param>
        /// <param name="logger">Logger interface.</param>
        internal ClientNotificationHandler(string path, EngineWindows engine, ILogger logger)
        {
            // An empty path is rejected the same way as a null one, both with
            // ArgumentNullException.
            this.itemPath = !string.IsNullOrEmpty(path) ? path : throw new ArgumentNullException(StringTable.DecodedText41());
            this.engine = engine ?? throw new ArgumentNullException(StringTable.DecodedText68());
            this.logger = logger ?? throw new ArgumentNullException(StringTable.DecodedText39());
        }

        /// <summary>
        /// Initializes an instance of the <see cref="ClientNotificationHandler"/> class.
        /// </summary>
        /// <param name="path">Full path to the placeholder item that is being created or modified.</param>
        /// <param name="placeholderItem">Placeholder information, <see cref="RemoteItemInfo"/>.</param>
        /// <param name="engine">An instance of the <see cref="EngineWindows"/> object.</param>
        /// <param name="logger">Logger interface.</param>
        internal ClientNotificationHandler(string path, RemoteItemInfo placeholderItem, EngineWindows engine, ILogger logger) :
            this(path, engine, logger)
        {
            this.placeholder = placeholderItem;
        }

        /// <summary>
        /// Initializes an instance of the <see cref="ClientNotificationHandler"/> class.
        /// </summary>
        /// <param name="path">Full path to the placeholder item that is being created or modified.</param>
        /// <param name="placeholderItem">Placeholder information, <see cref="RemoteItemInfo"/>.</param>
        /// <param name="item">File system item to create a placeholder for.</param>
        /// <param name="engine">An instance of the <see cref="EngineWindows"/> object.</param>
        /// <param name="logger">Logger interface.</param>
        internal ClientNotificationHandler(string path, RemoteItemInfo placeholderItem, IFileSystemItem item, EngineWindows engine, ILogger logger) :
            this(path, placeholderItem, engine, logger)
        {
            this.fileSystemItem = item;
        }

        /// <summary>
        /// Gets the placeholder information, reading it on first use.
        /// </summary>
        internal RemoteItemInfo GetPlaceholder()
        {
            // The placeholder is read once and cached; a placeholder passed to a constructor is
            // returned as is and never reread. A failed read is not cached as a value, so a null
            // result is retried on the next call.
            if (placeholder == null)
            {
                placeholder = PlaceholderItem.GetRemoteItemInfo(itemPath, engine.FileSystemAccessor.IsActive);
            }
            return placeholder;
        }

        /// <summary>
        /// Sources are tried in order: cached placeholder, the supplied item, the placeholder read
        /// from disk, then raw file attributes. Returns false with a null type only when all four
        /// fail.
        /// </summary>
        private bool TryGetItemType(out FileSystemItemType? itemItemType)
        {
            // See if we can get placeholder from environment.
            if (placeholder != null)
            {
                itemItemType = placeholder.ItemType;
                return true;
            }
            if (fileSystemItem != null)
            {
                // Any item that is not an IFile is treated as a folder.
                itemItemType = fileSystemItem is IFile ? FileSystemItemType.File : FileSystemItemType.Folder;
                return true;
            }
            // On success this also caches the placeholder in the field, so later calls to
            // GetPlaceholder and TryGetItemType skip the read.
            if (PlaceholderItem.TryGetRemoteItemInfo(itemPath, engine.FileSystemAccessor.IsActive, out placeholder, out _))
            {
                itemItemType = placeholder.ItemType;
                return true;
            }

            // Can't get placeholder, check file system instead.
            if (TryGetItemTypeFromAttributes(out FileAttributes? attributes, out itemItemType))
            {
                return true;
            }

            itemItemType = null;
            return false;
        }

        private bool TryGetItemTypeFromAttributes(out FileAttributes? attributes, out FileSystemItemType? itemType)
        {
            if (WindowsFileSystemItem.TryGetAttributes(itemPath, out attributes))
            {
                FileAttributes? isDir = attributes & FileAttributes.Directory;
                // Only the Directory bit decides the type; any attribute set without it, including
                // ones for reparse points or devices, counts as a file.
                itemType = isDir == default(FileAttributes) ? FileSystemItemType.File : FileSystemItemType.Folder;
                return true;
            }
            else
            {
                attributes = null;
                itemType = null;
                return false;
            }
        }

        private static Metadata CreateMetadata(FileSystemInfo fileSystemInfo)
        {
            Metadata metadata;
            if (fileSystemInfo is FileInfo)
            {
                metadata = new FileMetadata();
            }
            else
            {
                metadata = new FolderMetadata();
            }

            // Pinned, unpinned and offline attributes are not copied.
            FileAttributes attributes = fileSystemInfo.Attributes & ~FileAttributePinned & ~FileAttributeUnpinned & ~FileAttributes.Offline;

            // Pinned, unpinned and offline are cleared so the sync state of the local item is not
            // carried into the metadata; other attribute bits pass through unchanged.
            metadata.Name = fileSystemInfo.Name;
            metadata.Attributes = attributes;
            metadata.CreationTime = fileSystemInfo.CreationTime;
            metadata.LastWriteTime = fileSystemInfo.LastWriteTime;
            metadata.LastAccessTime = fileSystemInfo.LastAccessTime;
            // The last write time stands in for the change time, so both fields always hold the
            // same value.
            metadata.ChangeTime = fileSystemInfo.LastWriteTime; // FileSystemInfo does not provide change time.

            if (fileSystemInfo is FileInfo fileInfo)
            {
                ((IFileMetadata)metadata).Length = fileInfo.Length;
            }

            return metadata;
        }

        /// <summary>
        /// Creates an <see cref="IMetadata"/> from the <see cref="FileSystemInfo"/>.
        /// </summary>
        /// <param name="fileSystemInfo">A <see cref="FileSystemInfo"/> (<see cref="FileInfo"/> or <see cref="DirectoryInfo"/>) to create metadata from.</param>
        /// <param name="operationContext">Operation context.</param>
        /// <returns>Metadata.</returns>
        public static IMetadata CreateMetadataFromContext(FileSystemInfo fileSystemInfo, IOperationContext operationContext)
        {
            var metadata = CreateMetadata(fileSystemInfo);
            // The remote item ID, properties and ETags come from the operation context, not from
            // the local file, so the metadata carries the sync identity of the item.
            metadata.RemoteStorageItemId = operationContext.RemoteStorageItemId;
            // Properties are put in a new dictionary so the metadata does not share the context's
            // instance.
            metadata.Properties = new PropertyDictionary(operationContext.Properties);
            metadata.MetadataETag = operationContext.Properties.GetMetadataETag();

            // Only file metadata carries a content ETag; folders get the metadata ETag alone.
            if (metadata is IFileMetadata file)
            {
                file.ContentETag = operationContext.Properties.GetContentETag();
            }

            return metadata;
        }

        /// <summary>
        /// Executes a shell verb on this item.
        /// </summary>
        /// <param name="verb">Verb to execute.</param>
        /// <returns>True if the shell started the action.</returns>
        public bool ExecVerb(Verb verb = Verb.Default)
        {
            // The folder is hydrated before the shell is invoked, so the shell finds the item
            // present on disk.
            DirectoryHydrator.EnsureHydrated(itemPath);

            ShellExecuteInfo info = default(ShellExecuteInfo);
            // ShellExecuteEx requires cbSize to match the size of the marshalled structure, or the
            // call fails.
            info.cbSize = Marshal.SizeOf<ShellExecuteInfo>(info);
            info.nShow = SW_SHOWNORMAL;
            info.lpFile = itemPath;

            switch (verb)
            {
                case Verb.Print:
                    info.lpVerb = StringTable.DecodedText490();
                    // Printing runs minimized, so the window that handles the print stays out of
                    // the way.
                    info.nShow = SW_MINIMIZE;
                    break;
                case Verb.Default:
                case Verb.Open:
                    info.lpVerb = StringTable.DecodedText491();
                    break;
                case Verb.Edit:
                    info.lpVerb = StringTable.DecodedText492();
                    break;
                case Verb.OpenWith:
                    info.lpVerb = StringTable.DecodedText493();
                    // SEE_MASK_INVOKEIDLIST lets the shell resolve the verb through the item's
                    // context menu handlers instead of the registry verb alone.
                    info.fMask = SEE_MASK_INVOKEIDLIST;
                    break;
                // The item itself is not launched here; lpFile is replaced with another program
                // and the item path is passed inside the parameters.
                case Verb.ShowInFolder:
                    info.lpVerb = StringTable.DecodedText491();
                    // SEE_MASK_NOCLOSEPROCESS asks the shell to return a process handle in
                    // hProcess; it is closed after the call.
                    info.fMask = SEE_MASK_NOCLOSEPROCESS;
                    info.lpFile = StringTable.DecodedText249();
                    info.lpParameters = StringTable.DecodedText494() + itemPath + StringTable.DecodedText75();
                    break;
            }

            // The return value only tells whether the shell started the action, not whether the
            // launched program succeeded. A verb value not listed above leaves lpVerb unset, and
            // the shell then uses its default.
            bool result = ShellExecute.ShellExecuteEx(ref info);
            new Microsoft.Win32.SafeHandles.SafeProcessHandle(info.hProcess, true).Dispose();
            return result;
        }
    }
}

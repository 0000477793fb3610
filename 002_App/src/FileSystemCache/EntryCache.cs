/*
 * Keeps a local on-disk mirror of remote item data under a per-root folder in local app data. Each
 * folder entry is a subfolder named by its numeric file id, which holds the data records of its
 * child files; the folder also has an item file and an info record (version, parent id, name)
 * keyed by the same id. Writes arrive directly or through the write queue, which StartAsync begins
 * draining only after EnsureRootAsync has created the cache folder and the root entry. Queued and
 * purge writes for one folder are serialized through per-folder locks in folderLocks. PurgeAsync
 * walks placeholders to restore missing records, while RemoveEntryAsync and CleanupAsync delete
 * entries and the orphans below them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;
using App.Reflection;
using App.Storage;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;
using Localization;

namespace FileSystemCache
{
    /// <summary>
    /// Local on-disk storage of remote item data and of the folder hierarchy.
    /// </summary>
    internal class EntryCache : IRemoteStorage, IDisposable
    {
        /// <summary>
        /// Win32 error code returned when the file does not exist.
        /// </summary>
        private const int ErrorFileNotFound = 2;

        /// <summary>
        /// Compared against in EnumerateEntryFiles and appended to an entry folder path in
        /// GetEntryFolder; read once from the string table when the type is first used.
        /// </summary>
        private static readonly string MarkerFileName = StringTable.DecodedText224();

        /// <summary>
        /// Path of the user file system root. Its file id becomes RootId, and the path text itself
        /// is embedded in the cache path by BuildCachePath.
        /// </summary>
        private readonly string userFileSystemRootPath;
        /// <summary>
        /// Limit passed to every ConcurrentRunner.RunAsync call in this class, covering child
        /// writes, both purge passes and both cleanup passes.
        /// </summary>
        private readonly int maxDegreeOfParallelism;
        private readonly ILogger logger;
        /// <summary>
        /// One lock per folder id, created on demand by DictionaryHelper.GetLock.
        /// WriteChildrenAsync and PurgeFolderAsync lock the folder's own id, while PurgeAsync uses
        /// key 0 for a whole purge.
        /// </summary>
        private readonly ConcurrentDictionary<ulong, FolderLock<ulong>> folderLocks;
        /// <summary>
        /// Unbounded first-in first-out queue of folder writes, filled by QueueWriteAsync and
        /// emptied by ProcessQueueAsync.
        /// </summary>
        private readonly BlockingCollection<WriteRequest> writeQueue = new BlockingCollection<WriteRequest>(new ConcurrentQueue<WriteRequest>());
        /// <summary>
        /// Set by CreateCacheFolder, through either the CacheFolder getter or EnsureRootAsync. It
        /// stays null while the cache is inactive.
        /// </summary>
        private string cacheFolder;
        /// <summary>
        /// Zero means the root id has not been resolved yet; RootId fills it on first read.
        /// </summary>
        private ulong rootId = 0;
        /// <summary>
        /// While a CleanupAsync call is running, another call returns 0 at once. CleanupAsync
        /// resets the flag in its finally block.
        /// </summary>
        private bool cleanupRunning = false;
        private bool disposed;

        /// <summary>
        /// Indicates whether the cache stores data on disk.
        /// </summary>
        public bool IsActive { get; private set; }

        /// <summary>
        /// Cache of the item content.
        /// </summary>
        public ContentCache Changes { get; }

        /// <summary>
        /// Folder that contains the cache folder.
        /// </summary>
        public string CacheParentFolder
        {
            // Reads the field rather than CacheFolder, so it never creates the cache folder. It
            // returns null until something else has created it.
            get
            {
                return cacheFolder == null ? null : Path.GetDirectoryName(cacheFolder);
            }
        }

        /// <summary>
        /// Folder where the cache is stored. Created on first access.
        /// </summary>
        public string CacheFolder
        {
            get
            {
                // When the cache is inactive the folder is never created, so the getter returns
                // the field as it stands, which is null unless it was set earlier.
                if (IsActive)
                {
                    if (string.IsNullOrWhiteSpace(cacheFolder))
                    {
                        // Lazy creation: the first read that finds no folder builds the path under
                        // local app data and creates it on disk.
                        cacheFolder = CreateCacheFolder(userFileSystemRootPath);
                    }
                }
                return cacheFolder;
            }
        }

        /// <summary>
        /// Cache folder shared by all users of the computer.
        /// </summary>
        public string GetSharedCacheFolder
        {
            get
            {
                // Uses the same layout as the per-user cache path but is rooted at the common
                // application data folder, with one more segment added. The folder is not created
                // here.
                return Path.Combine(BuildCachePath(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)), StringTable.DecodedText209());
            }
        }

        /// <summary>
        /// Path to the marker file placed beside the cache folder.
        /// </summary>
        public string GetMarkerFilePath
        {
            get
            {
                // Goes through CacheFolder, so reading this property creates the cache folder when
                // the cache is active. The marker file sits in the cache folder's parent, beside
                // the cache folder.
                return Path.Combine(Path.GetDirectoryName(CacheFolder), StringTable.DecodedText210());
            }
        }

        /// <summary>
        /// Id of the user file system root folder.
        /// </summary>
        internal ulong RootId
        {
            get
            {
                // The id is resolved from the root path once and then reused. A resolved id of 0
                // would be looked up again on every read, because 0 marks "unresolved".
                if (rootId == 0)
                {
                    rootId = ParentIdResolver.GetFileId(userFileSystemRootPath);
                }
                return rootId;
            }
        }

        /// <summary>
        /// A null root path or logger throws ArgumentNullException. ContentCache receives this
        /// instance, so it is created last, after every other field has been set.
        /// </summary>
        protected internal EntryCache(string userFileSystemRootPath, bool isActive, int maxDegreeOfParallelism, ILogger logger)
        {
            this.maxDegreeOfParallelism = maxDegreeOfParallelism;
            this.userFileSystemRootPath = userFileSystemRootPath ?? throw new ArgumentNullException(StringTable.DecodedText47());
            IsActive = isActive;
            this.logger = logger ?? throw new ArgumentNullException(StringTable.DecodedText39());
            folderLocks = new ConcurrentDictionary<ulong, FolderLock<ulong>>();
            Changes = new ContentCache(this);
        }

        private static string GetDataFilePath(string root, ulong folderId, string name)
        {
            // Data record path for a child file: the parent folder entry's directory, then the
            // child's name, then a fixed suffix. For example, folder id 42 and name "a.txt" give
            // <root>\42\a.txt followed by the suffix.
            return Path.Combine(GetFolderPath(root, folderId), name) + StringTable.DecodedText211();
        }

        private static string GetItemFilePath(string root, ulong id)
        {
            // Path of a folder entry's item file, which holds the raw item data written by
            // WriteItemDataAsync. It is the id folder path with a fixed suffix appended.
            return GetFolderPath(root, id) + StringTable.DecodedText212();
        }

        private static string GetInfoFilePath(string root, ulong id)
        {
            // Path of a folder entry's info record (version, parent id, name). It is built like
            // the item file path but with a different suffix.
            return GetFolderPath(root, id) + StringTable.DecodedText213();
        }

        private static string GetFolderPath(string root, ulong id)
        {
            // Entry folders are named by the decimal id, and EnumerateEntryIds parses that name
            // back with ulong.Parse.
            return Path.Combine(root, id.ToString());
        }

        internal string GetEntryFolder(ulong id)
        {
            // Uses the field rather than CacheFolder, so the cache folder must already have been
            // set by StartAsync or a CacheFolder read for the result to lie under it.
            return Path.Combine(GetFolderPath(cacheFolder, id), MarkerFileName);
        }

        internal string GetEntryDataPath(ulong id, string name)
        {
            // Same precondition as GetEntryFolder: it reads the cacheFolder field and never
            // creates the folder.
            return GetDataFilePath(cacheFolder, id, name);
        }

        /// <summary>
        /// Adds folder content to the write queue.
        /// </summary>
        public async Task QueueWriteAsync(string folderPath, ulong folderId, byte[] folderData, IMetadata[] items, byte[][] itemsData)
        {
            // items and itemsData are parallel arrays, and WriteChildrenAsync pairs items[i] with
            // itemsData[i].
            if (itemsData == null) throw new ArgumentNullException(StringTable.DecodedText452());
            // Only enqueues the request. The write itself runs later on the thread pool, so
            // returning from here says nothing about whether it succeeded.
            writeQueue.Add(new WriteRequest
            {
                FolderPath = folderPath,
                FolderId = folderId,
                FolderData = folderData,
                Items = items,
                ItemsData = itemsData
            });
        }

        /// <summary>
        /// Creates the root entry and starts processing the write queue.
        /// </summary>
        public async Task StartAsync(CancellationToken cancellationToken)
        {
            // The cache folder and root entry must exist before queued writes start, because those
            // writes build their paths from CacheFolder.
            await EnsureRootAsync(cancellationToken);
            // Not awaited: the queue loop keeps running in the background until the token is
            // cancelled.
            _ = Task.Run(() => ProcessQueueAsync(cancellationToken), cancellationToken);
        }

        private async Task ProcessQueueAsync(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                // Blocks until a request arrives; passing the token lets cancellation end the
                // wait.
                WriteRequest request = writeQueue.Take(cancellationToken);
                // Each request goes to the thread pool and is not awaited, so several folders can
                // be written at once and the OperationResult is dropped. If two requests for the
                // same folder overlap, the later one gets Conflict from the folder lock, and
                // nothing here observes that result.
                ThreadPool.QueueUserWorkItem(async state =>
                {
                    WriteRequest queued = (WriteRequest)state;
                    await WriteChildrenAsync(queued.FolderPath, queued.FolderId, queued.FolderData, queued.Items, queued.ItemsData, cancellationToken);
                }, request);
            }

            // Requests still queued after the loop ends are taken and discarded without being
            // written.
            while (writeQueue.TryTake(out _))
            {
            }
        }

        internal async Task<OperationResult> WriteChildrenAsync(string folderPath, ulong folderId, byte[] folderData, IMetadata[] items, byte[][] itemsData, CancellationToken cancellationToken)
        {
            // Repeated here because this internal method is also callable directly, not only
            // through QueueWriteAsync.
            if (itemsData == null) throw new ArgumentNullException(StringTable.DecodedText452());

            // Starts as Failed and is turned into Conflict or success below.
            OperationResult result = new OperationResult(OperationStatus.Failed, 0, null, null, null);
            // Per-folder lock keyed by folderId. While one call holds it, another call for the
            // same id gets Conflict instead of waiting, and nothing is written for that call.
            using (FolderLock<ulong> folderLock = DictionaryHelper.GetLock(folderLocks, folderId))
            {
                if (!folderLock.TryEnter())
                {
                    return result.SetFailed(OperationStatus.Conflict, StringTable.DecodedText465());
                }

                // Times the whole folder write for the debug summary logged at the end.
                Stopwatch stopwatch = Stopwatch.StartNew();
                // The folder's own record, under its parent, so that its children can be found
                // under it.
                if (folderData?.Length > 0)
                {
                    // TrimEnd lets a path with a trailing separator still yield a name and a
                    // parent. For example, "C:\Root\Docs\" gives parent "C:\Root" and name "Docs".
                    string folder = folderPath.TrimEnd(Path.DirectorySeparatorChar);
                    // The folder's parent id is the live file id of its containing directory in
                    // the user file system, not a value taken from the cache.
                    ItemIdentity folderItem = new ItemIdentity(FileSystemItemType.Folder, folderId, ParentIdResolver.GetFileId(Path.GetDirectoryName(folder)), Path.GetFileName(folder));
                    try
                    {
                        await WriteItemAsync(folderItem, folderData, cancellationToken);
                    }
                    catch (Exception exception)
                    {
                        // Logged like a child that could not be written; the children are still written.
                        logger.LogError(StringTable.DecodedText445(), folderPath, null, exception);
                    }
                }
                // Runs each child index independently, with at most maxDegreeOfParallelism at
                // once. Failures are passed to the handler below, which logs the child's full
                // path.
                await ConcurrentRunner.RunAsync(
                    Enumerable.Range(0, items.Length),
                    async index =>
                    {
                        // After cancellation, the remaining children return without writing
                        // instead of throwing.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }

                        IMetadata metadata = items[index];
                        byte[] data = itemsData[index];
                        string path = Path.Combine(folderPath, metadata.Name);
                        // Anything that is not IFileMetadata is stored as a folder.
                        FileSystemItemType itemType = metadata is IFileMetadata ? FileSystemItemType.File : FileSystemItemType.Folder;
                        // The child's id is its file id in the user file system. A child whose
                        // path yields no id, for example one not yet present on disk, is skipped
                        // without error.
                        if (ParentIdResolver.TryGetFileId(path, out ulong? id))
                        {
                            ItemIdentity item = new ItemIdentity(itemType, id.Value, folderId, metadata.Name);
                            await WriteItemAsync(item, data, cancellationToken);
                        }
                    },
                    (index, exception) =>
                    {
                        logger.LogError(StringTable.DecodedText445(), Path.Combine(folderPath, items[index].Name), null, exception);
                    },
                    maxDegreeOfParallelism,
                    cancellationToken);

                stopwatch.Stop();
                // Logged at debug level with the number of children given and the elapsed time.
                logger.LogDebug(string.Format(StringTable.DecodedText462(), items.Length, DurationFormatter.Format(stopwatch.Elapsed)), folderPath);
                // The success count is items.Length, the number of children passed in, including
                // any that were skipped or whose write failed above.
                return result.SetSucess(items.Length, null);
            }
        }

        /// <summary>
        /// Recursive worker: it restores missing cache records for placeholders directly inside
        /// folderPath, then descends into placeholder subfolders. It returns the number of records
        /// written in the whole subtree.
        /// </summary>
        private async Task<long> PurgeFolderAsync(string folderPath, CancellationToken cancellationToken, ILogger log)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return 0;
            }
            if (string.IsNullOrWhiteSpace(folderPath)) throw new ArgumentNullException(StringTable.DecodedText464());

            long count = 0;
            // If the folder's own id cannot be read, nothing below it is visited, and the error is
            // only logged at debug level.
            if (ParentIdResolver.TryGetFileId(folderPath, out ulong? folderId, out WindowsApi.ErrorInfo folderError))
            {
                // EnumerateFileSystemInfos is lazy, so the two passes below each enumerate the
                // directory afresh.
                IEnumerable<FileSystemInfo> entries = new DirectoryInfo(folderPath).EnumerateFileSystemInfos();
                using (FolderLock<ulong> folderLock = DictionaryHelper.GetLock(folderLocks, folderId.Value))
                {
                    // If another purge or write holds this folder, its own entries are skipped,
                    // but the second pass below still descends into its subfolders.
                    if (folderLock.TryEnter())
                    {
                        await ConcurrentRunner.RunAsync(
                            entries,
                            async entry =>
                            {
                                // Entries whose placeholder state cannot be read are logged as
                                // errors, and entries that are not placeholders are ignored.
                                if (PlaceholderItem.TryGetIsPlaceholderByPath(entry.FullName, out bool? isPlaceholder, out WindowsApi.ErrorInfo placeholderError))
                                {
                                    if (isPlaceholder.Value)
                                    {
                                        FileSystemItemType itemType = entry is FileInfo ? FileSystemItemType.File : FileSystemItemType.Folder;
                                        ulong? itemId = null;
                                        ItemIdentity item = null;
                                        if (itemType == FileSystemItemType.File)
                                        {
                                            // A file's record is keyed by parent id and name, so
                                            // id 0 is enough for the existence check; the real id
                                            // is set just before writing.
                                            item = ItemIdentity.ForFile(0, folderId.Value, entry.Name);
                                        }
                                        else if (ParentIdResolver.TryGetFileId(entry.FullName, out itemId))
                                        {
                                            // A folder's record is keyed by its own id, so the id
                                            // is needed for the existence check. A folder whose id
                                            // cannot be read is skipped.
                                            item = new ItemIdentity(FileSystemItemType.Folder, itemId.Value, folderId.Value, entry.Name);
                                        }

                                        // Only items with no cache record are restored; existing
                                        // records are left as they are.
                                        if (item != null && !ItemExists(item))
                                        {
                                            log.LogDebug(StringTable.DecodedText499(), entry.FullName);
                                            // The identity bytes stored in the placeholder become
                                            // the record data.
                                            if (PlaceholderItem.TryGetFileIdentityByPath(entry.FullName, out byte[] data, out WindowsApi.ErrorInfo identityError))
                                            {
                                                // For files the id has not been read yet, so it is
                                                // read now. If it still cannot be read, nothing is
                                                // written for that file.
                                                if (!itemId.HasValue)
                                                {
                                                    ParentIdResolver.TryGetFileId(entry.FullName, out itemId);
                                                }
                                                if (itemId.HasValue)
                                                {
                                                    item.SetId(itemId.Value);
                                                    await WriteItemAsync(item, data, cancellationToken);
                                                    // Interlocked, because entries are processed in
                                                    // parallel and share count.
                                                    Interlocked.Increment(ref count);
                                                }
                                            }
                                            else
                                            {
                                                // When the placeholder identity cannot be read, the
                                                // item is skipped and only a debug message with the
                                                // error is logged.
                                                log.LogDebug(string.Format(StringTable.DecodedText500(), identityError), entry.FullName);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    log.LogError(string.Format(StringTable.DecodedText501(), placeholderError), entry.FullName, null, placeholderError.ToException(null));
                                }
                            },
                            (entry, exception) =>
                            {
                                log.LogError(StringTable.DecodedText447(), entry.FullName, null, exception);
                            },
                            maxDegreeOfParallelism,
                            cancellationToken);
                    }
                    else
                    {
                        log.LogDebug(StringTable.DecodedText465(), folderPath);
                    }
                }

                // Second pass, run outside the lock whether or not TryEnter succeeded. It recurses
                // only into entries that are directories, reparse points and not offline, the same
                // test PurgeAsync applies to the root. Each subfolder's count is added into this
                // folder's count.
                await ConcurrentRunner.RunAsync(
                    entries,
                    async entry =>
                    {
                        FileAttributes attributes = entry.Attributes;
                        if ((attributes & FileAttributes.Directory) != 0
                            && (attributes & FileAttributes.ReparsePoint) != 0
                            && (attributes & FileAttributes.Offline) == 0)
                        {
                            long purged = await PurgeFolderAsync(entry.FullName, cancellationToken, log);
                            Interlocked.Add(ref count, purged);
                        }
                    },
                    (entry, exception) =>
                    {
                        log.LogError(StringTable.DecodedText449(), entry.FullName, null, exception);
                    },
                    maxDegreeOfParallelism,
                    cancellationToken);
            }
            else
            {
                log.LogDebug(string.Format(StringTable.DecodedText466(), folderError), folderPath);
            }

            return count;
        }

        /// <summary>
        /// Restores missing cache entries from the placeholders in the user file system.
        /// </summary>
        /// <returns>Number of restored entries.</returns>
        public async Task<long> PurgeAsync(CancellationToken cancellationToken, ILogger log)
        {
            log.LogDebug(StringTable.DecodedText460(), userFileSystemRootPath);
            if (cancellationToken.IsCancellationRequested)
            {
                return 0;
            }

            long count = 0;
            // Key 0 serves as the whole-purge lock, so a second PurgeAsync while one is running
            // only logs a message and returns 0.
            using (FolderLock<ulong> rootLock = DictionaryHelper.GetLock(folderLocks, 0ul))
            {
                if (rootLock.TryEnter())
                {
                    Stopwatch stopwatch = Stopwatch.StartNew();
                    // Throws if the root path does not exist. Nothing in this method catches it,
                    // so the exception reaches the caller.
                    FileAttributes attributes = File.GetAttributes(userFileSystemRootPath);
                    // Only a root that is a directory, a reparse point and not offline is walked;
                    // otherwise the count stays 0.
                    if ((attributes & FileAttributes.Directory) != 0
                        && (attributes & FileAttributes.ReparsePoint) != 0
                        && (attributes & FileAttributes.Offline) == 0)
                    {
                        count = await PurgeFolderAsync(userFileSystemRootPath, cancellationToken, log);
                    }
                    stopwatch.Stop();
                    // The summary is logged only when at least one record was restored.
                    if (count > 0)
                    {
                        log.LogDebug(string.Format(StringTable.DecodedText462(), count, DurationFormatter.Format(stopwatch.Elapsed)), userFileSystemRootPath);
                    }
                }
                else
                {
                    log.LogMessage(StringTable.DecodedText463(), userFileSystemRootPath);
                }
            }

            return count;
        }

        /// <summary>
        /// Writes a file or folder entry to the cache.
        /// </summary>
        public async Task WriteItemAsync(ItemIdentity item, byte[] data, CancellationToken cancellationToken = default)
        {
            // When the cache is inactive, the call returns before any argument check, so invalid
            // arguments pass without error.
            if (!IsActive)
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(item.Name))
            {
                throw new ArgumentNullException(StringTable.DecodedText468());
            }
            if (data == null) throw new ArgumentNullException(StringTable.DecodedText469());

            // Files go to a data record in the parent folder's entry, which is opened without
            // truncation. Folders get their own entry folder with item and info files. The bool
            // from TryWriteFileAsync is discarded, so a failed file write is only logged there.
            if (item.Type == FileSystemItemType.File)
            {
                await TryWriteFileAsync(item, data, FileMode.OpenOrCreate, cancellationToken);
            }
            else
            {
                await WriteItemDataAsync(item, data, cancellationToken);
            }
        }

        /// <summary>
        /// Writes folder data and the folder info record.
        /// </summary>
        public async Task WriteItemDataAsync(ItemIdentity item, byte[] data = null, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }
            if (!IsActive)
            {
                return;
            }

            // The entry folder is created even when data is null, so after any call that is not
            // cancelled and finds the cache active, the folder entry exists.
            Directory.CreateDirectory(GetFolderPath(CacheFolder, item.Id));
            if (data != null)
            {
                // The item is indexed by its remote id in the content cache, where paths are looked
                // up by remote id, before the raw data is written to the item file.
                RemoteItemInfo info = RemoteItemInfo.ParseRemoteItemInfo(data, true);
                // Items without a remote id are not indexed, but their data is still written.
                if (info.RemoteStorageItemId != null)
                {
                    Changes.WriteContent(item, info.RemoteStorageItemId);
                }

                string itemPath = GetItemFilePath(CacheFolder, item.Id);
                // FileMode.Create truncates any earlier item file, so afterwards the file holds
                // exactly this data.
                using (WindowsFileSystemItem file = WindowsFileSystemItem.OpenFile(itemPath, FileApi.AccessSettings.Write, FileMode.Create, FileShare.Delete | FileShare.Read | FileShare.Write))
                {
                    using (FileStream stream = new FileStream(file.SafeHandle, FileAccess.Write))
                    {
                        await stream.WriteAsync(data, 0, data.Length, cancellationToken);
                    }
                }
            }

            // The info record is rewritten on every call, including with null data from
            // SaveFolderEntryAsync, which leaves the item file untouched.
            using (WindowsFileSystemItem infoFile = WindowsFileSystemItem.OpenFile(GetInfoFilePath(CacheFolder, item.Id), FileApi.AccessSettings.Write, FileMode.Create, FileShare.Delete | FileShare.Read | FileShare.Write))
            {
                using (FileStream stream = new FileStream(infoFile.SafeHandle, FileAccess.Write))
                {
                    using (BinaryWriter writer = new BinaryWriter(stream))
                    {
                        // TryReadEntryAsync reads this layout back: one version byte, the parent
                        // id as 8 bytes, then the name length-prefixed by BinaryWriter.
                        writer.Write(RemoteItemInfo.Version);
                        writer.Write(item.ParentId);
                        writer.Write(item.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Writes file data to the cache.
        /// </summary>
        public async Task SaveFileAsync(ItemIdentity item, byte[] data)
        {
            // The remote id index is written before the IsActive check, so it is kept even when
            // the on-disk cache is off.
            RemoteItemInfo info = RemoteItemInfo.ParseRemoteItemInfo(data, true);
            if (info.RemoteStorageItemId != null)
            {
                Changes.WriteContent(item, info.RemoteStorageItemId);
            }
            if (!IsActive)
            {
                return;
            }

            // The data record lives in the parent folder's entry, created here if it is missing.
            Directory.CreateDirectory(GetFolderPath(CacheFolder, item.ParentId));
            string dataPath = GetDataFilePath(CacheFolder, item.ParentId, item.Name);
            // OpenOrCreate keeps an existing file's length; WriteEntryRecordAsync trims the file
            // afterwards.
            using (FileStream stream = new FileStream(dataPath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Delete | FileShare.Read))
            {
                await WriteEntryRecordAsync(stream, item.Id, data);
            }
        }

        /// <summary>
        /// Writes file data to the cache.
        /// </summary>
        /// <returns>True on success, false otherwise.</returns>
        public async Task<bool> TryWriteFileAsync(ItemIdentity item, byte[] data, FileMode mode = FileMode.OpenOrCreate, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            // The remote id index is written even when the data file write below fails.
            RemoteItemInfo info = RemoteItemInfo.ParseRemoteItemInfo(data, true);
            if (info.RemoteStorageItemId != null)
            {
                Changes.WriteContent(item, info.RemoteStorageItemId);
            }

            // Declared outside the try so the finally block can release the handle on every path.
            SafeFileHandle handle = null;
            try
            {
                try
                {
                    Directory.CreateDirectory(GetFolderPath(CacheFolder, item.ParentId));
                    string dataPath = GetDataFilePath(CacheFolder, item.ParentId, item.Name);
                    // FileMode.Create is refused. The exception is caught below, logged with the
                    // item's id, parent and name, and the call returns false.
                    if (mode == FileMode.Create)
                    {
                        throw new InvalidOperationException(StringTable.DecodedText477());
                    }

                    // Shares Read and Delete but not Write, so while this handle is open, another
                    // open of the same data file for writing is refused by Windows sharing rules,
                    // while readers can still open it.
                    if (WindowsFileSystemItem.TryOpenHandle(dataPath, FileApi.AccessSettings.Write, mode, FileShare.Delete | FileShare.Read, out handle))
                    {
                        using (FileStream stream = new FileStream(handle, FileAccess.Write))
                        {
                            await WriteEntryRecordAsync(stream, item.Id, data);
                        }
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    // Any failure from folder creation, opening or writing is logged here and
                    // leads to the false return below.
                    logger.LogError(string.Format(StringTable.DecodedText478(), item.Id, item.ParentId, item.Name), null, null, ex);
                }
            }
            finally
            {
                handle?.Close();
                handle?.Dispose();
            }

            return false;
        }

        private async Task WriteEntryRecordAsync(Stream stream, ulong id, byte[] data)
        {
            // Disposing the writer also disposes the stream it was given.
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                // Record layout: one version byte, a 4-byte data length, the data, then the 8-byte
                // item id.
                writer.Write(RemoteItemInfo.Version);
                writer.Write(data.Length);
                writer.Write(data);
                writer.Write(id);
                // Cuts off bytes left from a longer earlier record, since the file was opened
                // without truncation. For example, 100 bytes of data give 1 + 4 + 100 + 8 = 113
                // bytes, which matches 5 + data.Length + 8.
                stream.SetLength(5 + data.Length + 8);
            }
        }

        /// <summary>
        /// Verifies if the entry exists in the cache.
        /// </summary>
        public bool ItemExists(ItemIdentity item)
        {
            // Files are checked by their data record under parent id and name; folders are checked
            // by their item file under their own id.
            if (item.Type == FileSystemItemType.File)
            {
                return HasEntryData(item.ParentId, item.Name);
            }
            else
            {
                // For folders, TryRemoveEntry only probes the item file and deletes nothing.
                return TryRemoveEntry(item.Id);
            }
        }

        /// <summary>
        /// Probes a folder entry's item file by opening it for read and closing it again; nothing
        /// is deleted. It returns false only when the open fails with Win32 error 2
        /// (ErrorFileNotFound). Any other failure, including an exception logged below, reports the
        /// entry as present.
        /// </summary>
        public bool TryRemoveEntry(ulong id)
        {
            bool exists = true;
            string itemPath = GetItemFilePath(CacheFolder, id);
            SafeFileHandle handle = null;
            try
            {
                try
                {
                    if (!WindowsFileSystemItem.TryOpenHandle(itemPath, FileApi.AccessSettings.Read, FileMode.Open, FileShare.Delete | FileShare.Read | FileShare.Write, out handle))
                    {
                        // Read straight after the failed open, before another call can overwrite
                        // the thread's last error.
                        int lastError = Marshal.GetLastWin32Error();
                        if (lastError == ErrorFileNotFound)
                        {
                            exists = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.LogError(string.Format(StringTable.DecodedText214(), id), null, null, ex);
                }
            }
            finally
            {
                handle?.Close();
                handle?.Dispose();
            }

            return exists;
        }

        public bool HasEntryData(ulong id, string name)
        {
            // Unlike the readers below, there is no IsActive check, so the path is built from
            // CacheFolder as it stands.
            string dataPath = GetDataFilePath(CacheFolder, id, name);
            FileInfo fileInfo = new FileInfo(dataPath);
            // A zero-length data file counts as absent; a valid record is at least 13 bytes even
            // with empty data.
            return fileInfo.Exists && fileInfo.Length > 0;
        }

        /// <summary>
        /// Returns null when the cache is inactive. Unlike the Try readers, a missing data file
        /// throws from the FileStream constructor instead of returning a status.
        /// </summary>
        public async Task<byte[]> ReadEntryBytesAsync(ulong id, string name)
        {
            if (!IsActive)
            {
                return null;
            }

            string dataPath = GetDataFilePath(CacheFolder, id, name);
            // Shares Write and Delete so this reader does not block writers or deletion of the
            // same record.
            using (FileStream stream = new FileStream(dataPath, FileMode.Open, FileAccess.Read, FileShare.Delete | FileShare.Read | FileShare.Write))
            {
                return await ReadStreamAsync(stream);
            }
        }

        public async Task<(bool, byte[], WindowsApi.ErrorInfo)> ReadDataWithStatusAsync(ulong id, string name, CancellationToken cancellationToken)
        {
            // Reported if the call is cancelled before any open; OpenHandle replaces it with the
            // real outcome.
            WindowsApi.ErrorInfo error = WindowsApi.ErrorInfo.InvalidFunction;
            if (cancellationToken.IsCancellationRequested)
            {
                return (false, null, error);
            }

            try
            {
                string dataPath = GetDataFilePath(CacheFolder, id, name);
                using (SafeFileHandle handle = WindowsFileSystemItem.OpenHandle(dataPath, FileApi.AccessSettings.Read, FileMode.Open, FileShare.Delete | FileShare.Read | FileShare.Write, out error))
                {
                    // A handle that failed to open falls through to the error logging below
                    // instead of throwing.
                    if (!handle.IsInvalid)
                    {
                        using (FileStream stream = new FileStream(handle, FileAccess.Read))
                        {
                            byte[] data = await ReadStreamAsync(stream);
                            return (true, data, error);
                        }
                    }
                }

                // A failed open is logged at debug level only, and the caller still receives the
                // error code in the tuple.
                if (error.IsError())
                {
                    logger.LogDebug(string.Format(StringTable.DecodedText474(), name, id, error));
                }
            }
            catch (Exception ex)
            {
                // Exceptions while reading are logged with the name, id and last error, and then
                // reported as not found.
                logger.LogError(string.Format(StringTable.DecodedText474(), name, id, error), null, null, ex);
            }

            return (false, null, error);
        }

        /// <summary>
        /// Reads the version byte, checks it with RemoteItemInfo.CheckVersion, then the 4-byte
        /// length and that many bytes. The trailing id is not read. BinaryReader.ReadBytes returns
        /// fewer bytes if the file ends early, and disposing the reader closes the stream.
        /// </summary>
        private async Task<byte[]> ReadStreamAsync(Stream stream)
        {
            using (BinaryReader reader = new BinaryReader(stream))
            {
                byte version = reader.ReadByte();
                RemoteItemInfo.CheckVersion(version);
                return reader.ReadBytes(reader.ReadInt32());
            }
        }

        /// <summary>
        /// Reads only the trailing item id of a data record by seeking past the payload; for
        /// example, a 100-byte payload puts the id at offset 105. A missing file, a record too
        /// short to hold the id, or any logged exception gives (false, null).
        /// </summary>
        public async Task<(bool, ulong?)> TryReadIdAsync(ulong id, string name)
        {
            SafeFileHandle handle = null;
            try
            {
                try
                {
                    string dataPath = GetDataFilePath(CacheFolder, id, name);
                    if (WindowsFileSystemItem.TryOpenHandle(dataPath, FileApi.AccessSettings.Read, FileMode.Open, FileShare.Delete | FileShare.Read | FileShare.Write, out handle))
                    {
                        using (FileStream stream = new FileStream(handle, FileAccess.Read))
                        {
                            using (BinaryReader reader = new BinaryReader(stream))
                            {
                                try
                                {
                                    byte version = reader.ReadByte();
                                    RemoteItemInfo.CheckVersion(version);
                                    int length = reader.ReadInt32();
                                    // Seeking from the current position skips the payload without
                                    // reading it into memory.
                                    reader.BaseStream.Seek(length, SeekOrigin.Current);
                                    ulong itemId = reader.ReadUInt64();
                                    return (true, itemId);
                                }
                                catch (EndOfStreamException)
                                {
                                }
                            }
                        }
                    }
                    else if (handle != null && handle.IsInvalid)
                    {
                        // When the handle came back invalid, the last Win32 error and its
                        // exception message are logged as a plain message rather than an error.
                        WindowsApi.ErrorInfo error = (WindowsApi.ErrorInfo)WindowsApi.Win32Error.GetLastError();
                        Exception exception = error.ToException(null);
                        string message = exception != null ? exception.Message : string.Empty;
                        logger.LogMessage(string.Format(StringTable.DecodedText470(), error, message), string.Format(StringTable.DecodedText471(), id, name));
                    }
                }
                catch (Exception ex)
                {
                    logger.LogError(string.Format(StringTable.DecodedText473(), name, id), null, null, ex);
                }
            }
            finally
            {
                handle?.Close();
                handle?.Dispose();
            }

            return (false, null);
        }

        /// <summary>
        /// Returns the whole item file exactly as WriteItemDataAsync stored it, not a
        /// length-prefixed record. It returns null when the cache is inactive, and an open failure
        /// is not caught here.
        /// </summary>
        public async Task<byte[]> ReadFileBytesAsync(ulong id)
        {
            if (IsActive)
            {
                string itemPath = GetItemFilePath(CacheFolder, id);
                using (WindowsFileSystemItem file = WindowsFileSystemItem.OpenFile(itemPath, FileApi.AccessSettings.Read, FileMode.Open, FileShare.Delete | FileShare.Read | FileShare.Write))
                {
                    using (FileStream stream = new FileStream(file.SafeHandle, FileAccess.Read))
                    {
                        using (BinaryReader reader = new BinaryReader(stream))
                        {
                            // The stream length is cast to int, so the whole file is read in one
                            // call.
                            return reader.ReadBytes((int)stream.Length);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same read as ReadFileBytesAsync but without the IsActive check. A failed open returns
        /// (false, null), and exceptions are logged instead of thrown.
        /// </summary>
        public async Task<(bool, byte[])> TryReadBytesAsync(ulong id, CancellationToken cancellationToken)
        {
            SafeFileHandle handle = null;
            try
            {
                try
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return (false, null);
                    }

                    string itemPath = GetItemFilePath(CacheFolder, id);
                    if (WindowsFileSystemItem.TryOpenHandle(itemPath, FileApi.AccessSettings.Read, FileMode.Open, FileShare.Delete | FileShare.Read | FileShare.Write, out handle))
                    {
                        using (FileStream stream = new FileStream(handle, FileAccess.Read))
                        {
                            using (BinaryReader reader = new BinaryReader(stream))
                            {
                                byte[] data = reader.ReadBytes((int)stream.Length);
                                return (true, data);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.LogError(string.Format(StringTable.DecodedText214(), id), null, null, ex);
                }
            }
            finally
            {
                handle?.Close();
                handle?.Dispose();
            }

            return (false, null);
        }

        /// <summary>
        /// Reads the folder info record (parent Id and name).
        /// </summary>
        public async Task<(bool, RemoteIdInfo)> TryReadEntryAsync(ulong id)
        {
            // When the cache is inactive, no file is touched and (false, null) is returned.
            if (IsActive)
            {
                SafeFileHandle handle = null;
                try
                {
                    try
                    {
                        string infoPath = GetInfoFilePath(CacheFolder, id);
                        if (WindowsFileSystemItem.TryOpenHandle(infoPath, FileApi.AccessSettings.Read, FileMode.Open, FileShare.Delete | FileShare.Read | FileShare.Write, out handle))
                        {
                            using (FileStream stream = new FileStream(handle, FileAccess.Read))
                            {
                                using (BinaryReader reader = new BinaryReader(stream))
                                {
                                    // Fields are read in the order WriteItemDataAsync writes them.
                                    // The version byte is kept but not checked here, and Id comes
                                    // from the argument rather than the file.
                                    RemoteIdInfo info = new RemoteIdInfo
                                    {
                                        Version = reader.ReadByte(),
                                        Id = id,
                                        ParentId = reader.ReadUInt64(),
                                        Name = reader.ReadString()
                                    };
                                    return (true, info);
                                }
                            }
                        }
                    }
                    catch
                    {
                        // Any read failure, such as a short file, is reported as not found,
                        // without logging.
                        return (false, null);
                    }
                }
                finally
                {
                    if (handle != null)
                    {
                        handle.Close();
                        handle.Dispose();
                    }
                }
            }

            return (false, null);
        }

        /// <summary>
        /// Deletes the folder entry with all its content and starts the cleanup of orphaned entries.
        /// </summary>
        public async Task RemoveEntryAsync(ulong id, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            if (IsActive)
            {
                string folderPath = GetFolderPath(CacheFolder, id);
                if (Directory.Exists(folderPath))
                {
                    // The recursive delete removes the entry folder together with the data records
                    // of its child files.
                    Directory.Delete(folderPath, true);
                    // Not awaited: CleanupAsync then removes the folder entries whose parent entry
                    // folder is now gone, along with their descendants.
                    _ = Task.Run(() => CleanupAsync(cancellationToken));
                }
                else
                {
                    // A missing entry folder is only logged at debug level.
                    logger.LogDebug(StringTable.DecodedText456(), string.Format(StringTable.DecodedText457(), id));
                }
            }
        }

        /// <summary>
        /// Deletes folder entries whose parent folder entry no longer exists.
        /// </summary>
        /// <returns>Number of deleted folder entries.</returns>
        public async Task<long> CleanupAsync(CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return 0;
            }

            long removed = 0;
            if (cleanupRunning)
            {
                return removed;
            }
            cleanupRunning = true;

            try
            {
                try
                {
                    // Maps each folder entry id to the parent id in its info record. Entries
                    // without a readable info record are left out and are never deleted by this
                    // method.
                    ConcurrentDictionary<ulong, ulong> parents = new ConcurrentDictionary<ulong, ulong>();
                    Stopwatch stopwatch = Stopwatch.StartNew();

                    // The root is excluded because its parent is the directory containing the user
                    // root, which has no entry folder, so the root would always look orphaned.
                    await ConcurrentRunner.RunAsync(
                        EnumerateEntryIds().Where(id => id != RootId),
                        async id =>
                        {
                            var (found, info) = await TryReadEntryAsync(id);
                            if (found)
                            {
                                parents.TryAdd(id, info.ParentId);
                            }
                        },
                        (id, exception) =>
                        {
                            logger.LogError(string.Format(StringTable.DecodedText380(), id), null, null, exception);
                        },
                        maxDegreeOfParallelism,
                        cancellationToken);

                    await ConcurrentRunner.RunAsync(
                        parents,
                        async pair =>
                        {
                            // An entry is orphaned when no entry folder exists for its parent id.
                            // For example, with entries 20 (parent RootId) and 30 (parent 20),
                            // after RemoveEntryAsync(20) deletes folder 20, entry 30 is removed
                            // here.
                            if (Directory.Exists(GetFolderPath(CacheFolder, pair.Value)))
                            {
                                return;
                            }

                            string folderPath = GetFolderPath(CacheFolder, pair.Key);
                            try
                            {
                                // A folder may already be gone, for example because it was deleted
                                // as a descendant of another orphan handled in parallel. The
                                // resulting DirectoryNotFoundException is only logged.
                                Directory.Delete(folderPath, true);
                                Interlocked.Increment(ref removed);
                            }
                            catch (DirectoryNotFoundException)
                            {
                                logger.LogDebug(StringTable.DecodedText502(), folderPath);
                            }

                            // Descendants are found from the map built in the first pass, not by
                            // scanning disk, so everything recorded below the orphan is deleted
                            // with it.
                            List<string> subfolders = await CollectFoldersAsync(pair.Key, parents, cancellationToken);
                            foreach (string subfolder in subfolders)
                            {
                                if (cancellationToken.IsCancellationRequested)
                                {
                                    break;
                                }
                                try
                                {
                                    Directory.Delete(subfolder, true);
                                    Interlocked.Increment(ref removed);
                                }
                                catch (DirectoryNotFoundException)
                                {
                                    logger.LogDebug(StringTable.DecodedText503(), subfolder);
                                }
                            }
                        },
                        (pair, exception) =>
                        {
                            logger.LogError(string.Format(StringTable.DecodedText451(), pair.Key), null, null, exception);
                        },
                        maxDegreeOfParallelism,
                        cancellationToken);

                    stopwatch.Stop();
                    // The summary is logged only when at least one folder was removed.
                    if (removed > 0)
                    {
                        logger.LogDebug(string.Format(StringTable.DecodedText459(), removed, DurationFormatter.Format(stopwatch.Elapsed)));
                    }
                }
                catch (Exception ex)
                {
                    // An error outside the per-entry handlers, such as a failure while enumerating
                    // the cache folder, is logged, and the count so far is returned.
                    logger.LogError(ex.Message, null, null, ex);
                }
            }
            finally
            {
                // Cleared on every exit so that later cleanups can run.
                cleanupRunning = false;
            }

            return removed;
        }

        /// <summary>
        /// Depth-first walk over the id-to-parent map. Each entry whose parent is parentId is
        /// added, directly followed by its own descendants. For example, with {30→20, 40→30, 50→20}
        /// and parentId 20, the result holds folders 30, 40 and 50, and 40 always follows 30.
        /// </summary>
        private async Task<List<string>> CollectFoldersAsync(ulong parentId, ConcurrentDictionary<ulong, ulong> folders, CancellationToken cancellationToken)
        {
            List<string> result = new List<string>();
            foreach (KeyValuePair<ulong, ulong> folder in folders)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    // On cancellation this level returns an empty list instead of a partial one.
                    return new List<string>();
                }

                if (folder.Value == parentId)
                {
                    string folderPath = GetFolderPath(CacheFolder, folder.Key);
                    result.Add(folderPath);
                    result.AddRange(await CollectFoldersAsync(folder.Key, folders, cancellationToken));
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes the file data from the cache.
        /// </summary>
        public async Task DeleteEntryDataAsync(ulong id, string name, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            if (IsActive)
            {
                string dataPath = GetDataFilePath(CacheFolder, id, name);
                // A missing data file is logged at debug level and is not treated as an error.
                if (File.Exists(dataPath))
                {
                    try
                    {
                        File.Delete(dataPath);
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        // Only UnauthorizedAccessException is absorbed here; other IO errors reach
                        // the caller.
                        logger.LogDebug(ex.Message, string.Format(StringTable.DecodedText453(), id, name));
                    }
                }
                else
                {
                    logger.LogDebug(StringTable.DecodedText455(), string.Format(StringTable.DecodedText453(), id, name));
                }
            }
        }

        /// <summary>
        /// Saves the folder info record.
        /// </summary>
        public async Task SaveFolderEntryAsync(ulong id, ulong parentId, string name, string userFileSystemPath, CancellationToken cancellationToken)
        {
            // Ensures the entry folder and rewrites only the info record, because
            // WriteItemDataAsync is called without data. The userFileSystemPath argument is not
            // used.
            ItemIdentity item = new ItemIdentity(FileSystemItemType.Folder, id, parentId, name);
            await WriteItemDataAsync(item, null, cancellationToken);
        }

        /// <summary>
        /// Moves the file data to the new parent folder and name and saves the new data.
        /// </summary>
        public async Task RenameEntryAsync(ulong id, ulong oldParentId, string oldName, ulong newParentId, string newName, string userFileSystemPath, byte[] data, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }
            if (!IsActive)
            {
                return;
            }
            // Checked after the cancellation and IsActive checks, so a null data argument passes
            // silently when the cache is inactive.
            if (data == null) throw new ArgumentNullException(StringTable.DecodedText467());

            string oldPath = GetDataFilePath(CacheFolder, oldParentId, oldName);
            string newPath = GetDataFilePath(CacheFolder, newParentId, newName);
            // When no old record exists, nothing is moved, and SaveFileAsync below simply creates
            // the record at the new location.
            if (File.Exists(oldPath))
            {
                // The case-insensitive comparison stops a rename that only changes case from
                // deleting its own source, since both paths then name the same file. Any other
                // existing target is removed first, because the two-argument File.Move does not
                // overwrite.
                if (File.Exists(newPath) && !oldPath.Equals(newPath, StringComparison.InvariantCultureIgnoreCase))
                {
                    File.Delete(newPath);
                }
                string newFolder = GetFolderPath(CacheFolder, newParentId);
                // The new parent's entry folder may not exist yet.
                Directory.CreateDirectory(newFolder);
                File.Move(oldPath, newPath);
            }

            ItemIdentity item = ItemIdentity.ForFile(id, newParentId, newName);
            // The record at the new location is then rewritten with the new data and the file id,
            // and the remote id index is updated.
            await SaveFileAsync(item, data);
        }

        public ICustomData CreateCustomData(PlaceholderItem placeholder)
        {
            // The returned object shares this cache and its logger with the placeholder.
            return new PlaceholderCustomData(this, placeholder, logger);
        }

        private async Task EnsureRootAsync(CancellationToken cancellationToken)
        {
            if (!IsActive)
            {
                return;
            }
            // Runs only while cacheFolder is unset; once it is set, this method returns at once.
            if (!string.IsNullOrWhiteSpace(cacheFolder))
            {
                return;
            }

            cacheFolder = CreateCacheFolder(userFileSystemRootPath);
            // TryRemoveEntry reports true when the root's item file exists or could not be probed,
            // and in that case the existing root record is kept.
            if (TryRemoveEntry(RootId))
            {
                return;
            }

            string rootPath = userFileSystemRootPath.TrimEnd(Path.DirectorySeparatorChar);
            // The root's parent id is the file id of the directory containing the root, which has
            // no entry of its own in the cache.
            ulong parentId = ParentIdResolver.GetFileId(Path.GetDirectoryName(rootPath));
            string rootName = Path.GetFileName(rootPath);
            ItemIdentity root = new ItemIdentity(FileSystemItemType.Folder, RootId, parentId, rootName);
            // The root's record data is a serialized folder RemoteItemInfo built with null values
            // for the other fields.
            byte[] rootData = new RemoteItemInfo(FileSystemItemType.Folder, null, null, true, null, null).Serialize();
            await WriteItemDataAsync(root, rootData, default);
        }

        private string CreateCacheFolder(string rootPath)
        {
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Without a local application data folder there is nowhere to put the cache, so
            // DirectoryNotFoundException is thrown.
            if (string.IsNullOrEmpty(localAppData))
            {
                throw new DirectoryNotFoundException(StringTable.DecodedText217());
            }

            string path = BuildCachePath(localAppData);
            // An existing folder at this path that has content but no entry folder for the current
            // RootId is deleted whole before being recreated.
            if (Directory.Exists(path) && IsForeignCache(path))
            {
                logger.LogMessage(StringTable.DecodedText218());
                Directory.Delete(path, true);
            }

            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception)
            {
                // Any creation failure is rethrown as DirectoryNotFoundException, and the original
                // exception is not attached.
                throw new DirectoryNotFoundException(StringTable.DecodedText220());
            }

            return path;
        }

        private string BuildCachePath(string appDataPath)
        {
            string product = null;
            // The product name comes from the entry assembly's AssemblyProductAttribute; a missing
            // or empty name throws FileNotFoundException below.
            object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
            if (attributes.Length != 0)
            {
                product = (attributes[0] as AssemblyProductAttribute).Product;
            }
            if (string.IsNullOrEmpty(product))
            {
                throw new FileNotFoundException(StringTable.DecodedText221());
            }

            // The root path is embedded with its characters replaced so that it forms a single
            // folder name, keeping caches for different roots apart. The RemoteItemInfo version is
            // part of the path, so a format change starts a fresh cache. Path.Join keeps a root
            // path that is still rooted after the replace (a Linux path) below the app-data folder,
            // where Path.Combine would restart at it and put the cache inside the sync root.
            return Path.Join(
                appDataPath,
                product,
                userFileSystemRootPath.Replace(StringTable.DecodedText23(), StringTable.DecodedText111()),
                string.Format(StringTable.DecodedText222(), RemoteItemInfo.Version),
                StringTable.DecodedText223());
        }

        /// <summary>
        /// An empty folder is never foreign. A non-empty folder is foreign only when it has no
        /// subfolder named after RootId.
        /// </summary>
        private bool IsForeignCache(string path)
        {
            string rootFolder = GetFolderPath(path, RootId);
            return !Directory.Exists(rootFolder) && Directory.EnumerateFileSystemEntries(path).Any();
        }

        /// <summary>
        /// Enumerates Ids of all folder entries in the cache.
        /// </summary>
        public IEnumerable<ulong> EnumerateEntryIds()
        {
            // Goes through CacheFolder, so starting the enumeration creates the folder when the
            // cache is active. Every subfolder name must parse as ulong, or ulong.Parse throws
            // FormatException partway through the enumeration.
            foreach (string folderPath in Directory.EnumerateDirectories(CacheFolder))
            {
                string folderName = Path.GetFileName(folderPath);
                yield return ulong.Parse(folderName);
            }
        }

        /// <summary>
        /// Enumerates names of the file entries stored in the folder entry.
        /// </summary>
        public IEnumerable<string> EnumerateEntryFiles(ulong id)
        {
            // An id without an entry folder yields nothing.
            string folderPath = GetFolderPath(CacheFolder, id);
            if (!Directory.Exists(folderPath))
            {
                yield break;
            }

            foreach (string filePath in Directory.EnumerateFiles(folderPath))
            {
                // GetFileNameWithoutExtension strips only the last extension. Files whose
                // remaining name equals the marker name, ignoring case, are skipped.
                string name = Path.GetFileNameWithoutExtension(filePath);
                if (!name.Equals(MarkerFileName, StringComparison.InvariantCultureIgnoreCase))
                {
                    yield return name;
                }
            }
        }

        /// <summary>
        /// Builds the item path relative to the root from the cached folder hierarchy.
        /// </summary>
        public async Task<(bool, string)> TryGetEntryPathAsync(ulong id, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return (false, null);
            }

            string path = string.Empty;
            try
            {
                // Starting with ParentId = id makes the first iteration read the entry of id
                // itself, so the item's own name ends the path. For example, 30 (parent 20, name
                // "b") and 20 (parent RootId, name "a") give "a\b". For id equal to RootId the
                // loop never runs and (true, "") is returned.
                RemoteIdInfo info = new RemoteIdInfo { ParentId = id };
                while (info.ParentId != RootId)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return (false, null);
                    }

                    var (found, parent) = await TryReadEntryAsync(info.ParentId);
                    if (found)
                    {
                        info = parent;
                        // Each name is prepended, so the path grows from the item up towards the
                        // root.
                        path = Path.Combine(info.Name, path);
                    }
                    else
                    {
                        // A missing entry stops the walk and returns false along with the part
                        // built so far.
                        return (false, path);
                    }
                }

                return (true, path);
            }
            catch
            {
                // Any exception during the walk gives (false, null).
                path = null;
            }

            return (false, path);
        }

        /// <summary>
        /// Releases only the write queue, and only once. With disposing false, the call just marks
        /// the instance disposed.
        /// </summary>
        protected virtual void DisposeCore(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    writeQueue.Dispose();
                }
                disposed = true;
            }
        }

        public void Dispose()
        {
            DisposeCore(true);
            // Standard dispose pattern: finalization is suppressed once the queue has been
            // released.
            GC.SuppressFinalize(this);
        }
    }
}

/*
 * Holds a file system item's optional attributes, four timestamps and two ETag strings as plain
 * read-write properties, each over its own private field, with no checks or derived values.
 */
using System;
using System.Diagnostics;
using System.IO;
using GalsaZa.FileSystem;


namespace App.Storage
{
    /// <summary>
    /// A new instance starts with every value null, and nothing here tells an unset value apart
    /// from one set to null.
    /// </summary>
    internal class ItemBasicInfo : IFileSystemBasicInfo
    {
        /// <summary>
        /// Each backing field is hidden from the debugger so its value shows only once, under its
        /// property.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private FileAttributes? attributes;
        public FileAttributes? Attributes { get => attributes; set => attributes = value; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTimeOffset? creationTime;
        public DateTimeOffset? CreationTime { get => creationTime; set => creationTime = value; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTimeOffset? lastWriteTime;
        public DateTimeOffset? LastWriteTime { get => lastWriteTime; set => lastWriteTime = value; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTimeOffset? lastAccessTime;
        public DateTimeOffset? LastAccessTime { get => lastAccessTime; set => lastAccessTime = value; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTimeOffset? changeTime;
        public DateTimeOffset? ChangeTime { get => changeTime; set => changeTime = value; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string? metadataETag;
        /// <summary>
        /// The two ETags are stored independently; setting one never changes the other.
        /// </summary>
        public string? MetadataETag { get => metadataETag; set => metadataETag = value; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string? contentETag;
        public string? ContentETag { get => contentETag; set => contentETag = value; }

    }
}

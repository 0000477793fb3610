using System;
using System.Collections.Generic;
using System.IO;

namespace GalsaZa.FileSystem
{
    /// <summary>
    /// File or folder metadata.
    /// </summary>
    public interface IMetadata
    {
        /// <summary>Remote storage item ID.</summary>
        byte[] RemoteStorageItemId { get; set; }

        /// <summary>Parent remote storage item ID.</summary>
        byte[] RemoteStorageParentItemId { get; set; }

        /// <summary>File or folder name.</summary>
        string Name { get; set; }

        /// <summary>File or folder attributes.</summary>
        FileAttributes? Attributes { get; set; }

        /// <summary>Creation time.</summary>
        DateTimeOffset? CreationTime { get; set; }

        /// <summary>Last write time.</summary>
        DateTimeOffset? LastWriteTime { get; set; }

        /// <summary>Last access time.</summary>
        DateTimeOffset? LastAccessTime { get; set; }

        /// <summary>Change time.</summary>
        DateTimeOffset? ChangeTime { get; set; }

        /// <summary>ETag of the metadata.</summary>
        string MetadataETag { get; set; }

        /// <summary>Custom properties.</summary>
        IPropertiesDictionary Properties { get; set; }
    }

    /// <summary>
    /// File metadata.
    /// </summary>
    public interface IFileMetadata : IMetadata
    {
        /// <summary>File length.</summary>
        long? Length { get; set; }

        /// <summary>ETag of the file content.</summary>
        string ContentETag { get; set; }
    }

    /// <summary>
    /// Folder metadata.
    /// </summary>
    public interface IFolderMetadata : IMetadata
    {
    }

    /// <summary>
    /// Custom properties of an item, by name.
    /// </summary>
    public interface IPropertiesDictionary : IDictionary<string, object>
    {
    }
}

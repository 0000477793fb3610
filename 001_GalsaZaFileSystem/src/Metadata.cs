using System;
using System.Collections.Generic;
using System.IO;

namespace GalsaZa.FileSystem
{
    /// <summary>
    /// Represents file or folder metadata.
    /// </summary>
    public abstract class Metadata : IMetadata
    {
        /// <summary>Remote storage item  ID.</summary>
        public byte[] RemoteStorageItemId { get; set; }

        /// <summary>Parent remote storage item ID.</summary>
        public byte[] RemoteStorageParentItemId { get; set; }

        /// <summary>File or folder name.</summary>
        public string Name { get; set; }

        /// <summary>File or folder attributes.</summary>
        public FileAttributes? Attributes { get; set; }

        /// <summary>File or folder creation time with time zone bias.</summary>
        public DateTimeOffset? CreationTime { get; set; }

        /// <summary>File or folder write time.</summary>
        public DateTimeOffset? LastWriteTime { get; set; }

        /// <summary>File or folder access time.</summary>
        public DateTimeOffset? LastAccessTime { get; set; }

        /// <summary>File or folder change time.</summary>
        public DateTimeOffset? ChangeTime { get; set; } = null;

        /// <summary>Optional ETag value of the file or folder metadata.</summary>
        public string MetadataETag { get; set; } = null;

        /// <summary>Metadata dictionary used to remember remote storage metadata.</summary>
        public IPropertiesDictionary Properties { get; set; }

        /// <summary>Initializes properties.</summary>
        protected Metadata()
        {
            // This runs before any derived constructor body, so the dictionary receives an
            // instance whose derived fields still hold defaults. Each instance gets its own
            // dictionary unless the setter replaces it.
            this.Properties = new PropertyDictionary(this);
        }

    }
}

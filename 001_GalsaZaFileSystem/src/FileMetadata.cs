using GalsaZa.FileSystem;

#nullable enable

namespace GalsaZa.FileSystem
{
    /// <summary>
    /// File metadata.
    /// </summary>
    public class FileMetadata : Metadata, IFileMetadata
    {
        /// <summary>
        /// Length of the File.
        /// </summary>
        public long? Length { get; set; } = null;

        /// <summary>
        /// HTTP ETag (RFC7232) or another provider specific server version tag uniquely representing last version of the file on remote storage.
        /// Optional argument. Set to null if unknown.   
        /// </summary>
        public string? ContentETag { get; set; } = null;
    }
}

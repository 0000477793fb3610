namespace GalsaZa.FileSystem
{
    /// <summary>
    /// Represents file or folder operation.
    /// </summary>
    public class Operation
    {
        /// <summary>Path to file or folder.</summary>
        public string UserFileSystemPath { get; set; }

        /// <summary>File or folder type.</summary>
        public FileSystemItemType ItemType { get; set; }

        /// <summary>Get the result. <see cref="IInSyncResultContext"/></summary>
        public readonly IInSyncResultContext Result;

        /// <summary>Remote storage ID of the file or folder.</summary>
        public byte[] RemoteStorageItemId { get; set; }

        /// <summary>Initializes operation.</summary>
        protected Operation()
        {
            // Each operation owns one result context, created here and never replaceable because
            // the field is readonly.
            this.Result = new InSyncResultContext();
        }
    }
}

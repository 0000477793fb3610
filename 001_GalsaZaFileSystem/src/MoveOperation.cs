namespace GalsaZa.FileSystem
{
    /// <summary>
    /// Represents move operation.
    /// </summary>
    public class MoveOperation : Operation
    {
        /// <summary>Path to file or folder to move to.</summary>
        public string TargetUserFileSystemPath { get; set; }

        /// <summary>Remote Storage ID of the target parent folder.</summary>
        public byte[] TargetFolderRemoteStorageItemId { get; set; }
    }
}

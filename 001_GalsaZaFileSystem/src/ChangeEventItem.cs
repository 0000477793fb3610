namespace GalsaZa.FileSystem
{
    /// <summary>
    /// Describes a changed item.
    /// </summary>
    public class ChangeEventItem
    {
        /// <summary>
        /// Unique remote storage ID of a changed item.
        /// </summary>
        public readonly byte[] RemoteStorageItemId;

        /// <summary>
        /// User file system path of the changed item or a new item path in case of a rename operation. 
        /// </summary>
        public readonly string Path;

        /// <summary>
        /// The type of the item: file, folder or symbolic link.
        /// Use this property to determine the type of a deleted item since the item is missing in the source storage.
        /// </summary>
        public readonly FileSystemItemType? ItemType;

        /// <summary>
        /// Metadata of an item.
        /// </summary>
        public readonly IMetadata Metadata = null;

        /// <summary>
        /// Changed item's new user file system path in case of a rename or move operation.
        /// Specify <c>null</c> for create, modify and delete events.
        /// </summary>
        public readonly string NewPath = null;

        /// <summary>
        /// Custom data of the changed item.
        /// </summary>
        public readonly ICustomData Properties;

        /// <summary>
        /// Initializes the event item with the specified value. 
        /// </summary>
        /// <param name="remoteStorageItemId">The value of <see cref="RemoteStorageItemId"/>.</param>
        /// <param name="path">The value of <see cref="Path"/>.</param>
        /// <param name="itemType">The value of <see cref="ItemType"/>.</param>
        /// <param name="metadata">The value of <see cref="Metadata"/></param>
        /// <param name="newPath">The value of <see cref="NewPath"/>.</param>
        /// <param name="properties">The value of <see cref="Properties"/>.</param>
        public ChangeEventItem(byte[] remoteStorageItemId, string path, FileSystemItemType? itemType, IMetadata metadata, string newPath, ICustomData properties)
        {
            // Arguments are stored as given with no checks, so any reference argument may be null.
            // The ID array is kept by reference, so later changes to the caller's array show
            // through RemoteStorageItemId.
            RemoteStorageItemId = remoteStorageItemId;
            Path = path;
            ItemType = itemType;
            // The null initializers on Metadata and NewPath are always overwritten here. A
            // non-null newPath is therefore kept even for create, modify or delete events.
            Metadata = metadata;
            NewPath = newPath;
            Properties = properties;
        }
    }
}

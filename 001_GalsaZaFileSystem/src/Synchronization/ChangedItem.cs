namespace GalsaZa.FileSystem.Synchronization
{
    /// <summary>
    /// Item changed.
    /// </summary>
    public class ChangedItem
    {
        /// <summary>
        /// Item change type.
        /// </summary>
        public Change ChangeType;

        /// <summary>
        /// Changed item.
        /// </summary>
        public readonly IMetadata Metadata;

        /// <summary>
        /// Creates a new instance of ChangedItem.
        /// </summary>
        /// <param name="changeType">Item change type.</param>
        /// <param name="metadata">Changed item.</param>
        public ChangedItem(Change changeType, IMetadata metadata)
        {
            ChangeType = changeType;
            // Metadata is readonly and fixed at construction, while ChangeType stays a public
            // field that callers can reassign.
            Metadata = metadata;
        }
    }

}

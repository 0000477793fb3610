namespace GalsaZa.FileSystem.Windows.Explorer
{
    /// <summary>
    /// Specifies the view mode of a folder.
    /// </summary>
    public enum FolderViewMode
    {
        /// <summary>
        /// View folder items as large icons.
        /// </summary>
        Icon = 1,

        /// <summary>
        /// View folder items as small icons.
        /// </summary>
        Smallicon = 2,

        /// <summary>
        /// View folder items as a list of small icons, to the right of which is the item name.
        /// </summary>
        List = 3,

        /// <summary>
        /// View folder items as a list of small icons along with specified columns to the right of the icon.
        /// Specific columns to include are specified for each type of object.
        /// </summary>
        Details = 4,

        /// <summary>
        /// View folder items as thumbnails.
        /// </summary>
        Thumbnail = 5,

        /// <summary>
        /// View in a single image with a filmstrip selector.
        /// </summary>
        Thumbstrip = 7,

        /// <summary>
        /// View large icons with info tip support.
        /// </summary>
        Content = 8,

        /// <summary>
        /// View in a tiled list of smaller icons next to the file details.
        /// </summary>
        Tile = 6,
    }
}

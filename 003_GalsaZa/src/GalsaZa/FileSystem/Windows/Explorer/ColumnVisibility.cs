namespace GalsaZa.FileSystem.Windows.Explorer
{
    /// <summary>
    /// Column visibility.
    /// </summary>
    public enum ColumnVisibility
    {
        /// <summary>
        /// Column is visible.
        /// </summary>
        Visible,

        /// <summary>
        /// Column is hidden.
        /// </summary>
        Hidden,

        /// <summary>
        /// Column is not loaded.
        /// </summary>
        Unknown
    }
}

namespace GalsaZa.FileSystem.Windows.Explorer
{
    /// <summary>
    /// Specifies type column identifier.
    /// </summary>
    public enum ColumnIdentifierType
    {
        /// <summary>
        /// Property and format identifier.
        /// </summary>
        PropertyAndFormat = 0,

        /// <summary>
        /// Cloud column identifier.
        /// </summary>
        CloudColumnId = 1,

        /// <summary>
        /// Name identifier.
        /// </summary>
        Name = 2,

        /// <summary>
        /// Undefined identifier.
        /// </summary>
        Undefined = 3
    }
}

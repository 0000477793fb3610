namespace GalsaZa.FileSystem.Windows.Explorer
{
    /// <summary>
    /// Specifies possible statuses of column operations.
    /// </summary>
    public enum ColumnOperationStatus
    {
        /// <summary>
        /// The operation completed successfully.
        /// </summary>
        Success = 0,

        /// <summary>
        /// The operation failed.
        /// </summary>
        Failed = 1,

        /// <summary>
        /// An error occured during the operation.
        /// </summary>
        Exception = 2
    }
}

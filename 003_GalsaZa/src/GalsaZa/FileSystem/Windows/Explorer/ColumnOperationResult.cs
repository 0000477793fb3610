using System;

namespace GalsaZa.FileSystem.Windows.Explorer
{
    /// <summary>
    /// Result of a column, view mode, sort or refresh operation on an Explorer window.
    /// </summary>
    public class ColumnOperationResult
    {
        /// <summary>
        /// Status of the operation.
        /// </summary>
        public ColumnOperationStatus Status { get; }

        /// <summary>
        /// Message describing the outcome.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Exception that ended the operation, when <see cref="Status"/> is <see cref="ColumnOperationStatus.Exception"/>.
        /// </summary>
        public Exception Exception { get; }

        private ColumnOperationResult(ColumnOperationStatus status, string message, Exception exception)
        {
            Status = status;
            Message = message;
            Exception = exception;
        }

        internal static ColumnOperationResult Success(string message) => new ColumnOperationResult(ColumnOperationStatus.Success, message, null);

        internal static ColumnOperationResult Failure(string message) => new ColumnOperationResult(ColumnOperationStatus.Failed, message, null);

        internal static ColumnOperationResult Error(Exception exception, string message) => new ColumnOperationResult(ColumnOperationStatus.Exception, message, exception);
    }
}

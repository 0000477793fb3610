using System.Threading;
using App.Reflection;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;
using Placeholders2;

namespace h
{
    /// <summary>
    /// Base of the result contexts that answer a request of the operating system: holds the request
    /// and sends the answer.
    /// </summary>
    internal abstract class ConfirmationState : ResultContextHelper
    {
        /// <summary>The engine the request is for.</summary>
        protected readonly EngineWindows engine;

        /// <summary>The request.</summary>
        protected readonly CldApi.RequestData operationInfo;

        /// <summary>Cancels the request.</summary>
        protected readonly CancellationToken cancellationToken;

        private ErrorInfo lastError = (ErrorInfo)0;

        /// <summary>Result of the operation as the application reports it.</summary>
        public OperationResult Result { get; set; } = new OperationResult(OperationStatus.Success);

        /// <summary>Whether the item is left in sync.</summary>
        public bool SetInSync { get; set; } = true;

        protected ConfirmationState(CldApi.RequestData operationInfo, EngineWindows engine, CancellationToken cancellationToken)
        {
            this.operationInfo = operationInfo;
            this.engine = engine;
            this.cancellationToken = cancellationToken;
        }

        /// <summary>Sends the answer to the operating system (CfExecute).</summary>
        protected void ExecuteOperation(CldApi.CF_OPERATION_PARAMETERS parameters, CldApi.CfOperationType operationType, uint status = 0)
        {
            lastError = CldApi.CfExecute(operationInfo, parameters, operationType);
        }

        /// <summary>Reports a status for the operation to the operating system.</summary>
        public abstract void ReportStatus(CloudFileStatus status);

        /// <inheritdoc />
        public bool HasSucceeded() => lastError.Succeeded();

        /// <inheritdoc />
        public ErrorInfo GetError() => lastError;
    }
}

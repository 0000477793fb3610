using System.Threading;
using App.Reflection;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;
using WindowsApi;

namespace Native
{
    /// <summary>
    /// Base of the result contexts that answer a request of the operating system: holds the request
    /// and sends the answer. The result and the in-sync flag are those of <see cref="InSyncResultContext"/>.
    /// </summary>
    internal abstract class ConfirmationState : InSyncResultContext, ResultContextHelper
    {
        /// <summary>The engine the request is for.</summary>
        protected readonly EngineWindows engine;

        /// <summary>The request.</summary>
        protected readonly CldApi.RequestData operationInfo;

        /// <summary>Cancels the request.</summary>
        protected readonly CancellationToken cancellationToken;

        private ErrorInfo lastError = (ErrorInfo)0;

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

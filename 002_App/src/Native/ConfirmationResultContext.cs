/*
 * Answers one confirmation request from the OS cloud-file layer. The constructor hands the request
 * data, engine and cancellation token to the ConfirmationState base. The caller then sends a
 * success or an error acknowledgement through the base ExecuteOperation. The m_isDispatched flag
 * makes the first call to ReturnConfirmationResult, ReturnErrorResult or ReportStatus the only one
 * that sends anything, and later calls do nothing.
 */
using App.Reflection;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;
using System;
using System.Threading;

namespace Native
{
    /// <inheritdoc />
    class ConfirmationResultContext : ConfirmationState, IConfirmationResultContext, IInSyncResultContext, IResultContextBase, IResultContext
    {
        /// <summary>
        /// Indicates whether the result was already sent to the OS.
        /// </summary>
        bool m_isDispatched = false;

        public bool IsEnabled = true;

        /// <inheritdoc />
        internal ConfirmationResultContext(
            CldApi.RequestData operationInfo,
            EngineWindows engine, 
            CancellationToken cancellationToken)
            : base(operationInfo,engine, cancellationToken)
        {
            
        }


        
        /// <inheritdoc />
        public void ReturnConfirmationResult()
        {
            if (!m_isDispatched)
            {
                // The flag is set before the operation runs, so a second call sends nothing even
                // if ExecuteOperation throws on the first.
                m_isDispatched = true;

                var param = CldApi.CF_OPERATION_PARAMETERS.Create(
                    new CldApi.CF_OPERATION_PARAMETERS.CACHEFETCHDATA_ANYVERSION
                    {
                        CompletionStatus = NativeStatus.STATUS_SUCCESS,
                        Flags = CldApi.CF_CALLBACK_CACHEFETCH_DATA_FLAGS.None
                    });

                ExecuteOperation(param, CldApi.CfOperationType.Acknowledge);
            }
        }


        
        /// <inheritdoc />
        public void ReturnErrorResult(CloudFileStatus errorCode = default)
        {
            if (!m_isDispatched)
            {
                m_isDispatched = true;

                var param = CldApi.CF_OPERATION_PARAMETERS.Create(
                    new CldApi.CF_OPERATION_PARAMETERS.CACHEFETCHDATA_ANYVERSION()
                    {
                        CompletionStatus = (NativeStatus)errorCode.Code,
                        Flags = CldApi.CF_CALLBACK_CACHEFETCH_DATA_FLAGS.None
                    });

                // The error code is used twice: once as the completion status inside param and
                // once as a separate argument to ExecuteOperation.
                ExecuteOperation(
                    param,
                    CldApi.CfOperationType.Acknowledge,
                    (uint)errorCode.Code);
               
            }
        }

        /// <inheritdoc />
        public override void ReportStatus(CloudFileStatus status)
        {
            // Because this goes through ReturnErrorResult, the once-only guard applies: a status
            // reported after a result was already sent is dropped.
            ReturnErrorResult(status);
        }
    }
}

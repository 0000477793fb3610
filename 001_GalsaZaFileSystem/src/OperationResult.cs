using System;
using System.Collections.Generic;
using System.Linq;

namespace GalsaZa.FileSystem
{
    /// <summary>
    /// Represents operation result status.
    /// </summary>
    public class OperationResult
    {
        /// <summary>Operation result status.</summary>
        public OperationStatus Status;

        /// <summary>Number of affected records such as child items, children properties, dead properties, etc.</summary>
        public long Count = 0;

        /// <summary>Human readable status message for debugging.</summary>
        public string Message = null;

        /// <summary>Original exception occured while syncronization operation.</summary>
        public Exception Exception = null;

        /// <summary>File system filter that filtered the operation.</summary>
        public IFileSystemFilter FilteredBy = null;

        /// <summary>Path to a local shadow copy of the file.</summary>
        public string ShadowFilePath = null;

        /// <summary>Indicates whether the after event was fired.</summary>
        public bool AfterEventFired = false;


        /// <summary>Operations that were pefrormed during the synchronization request as part of the batch operationsor within the recursive delete or move.</summary>
        private readonly IList<OperationResult> m_history = new List<OperationResult>();

        /// <summary>Sets operation result status.</summary>
        /// <param name="status">Operation status.</param>
        /// <param name="affectedCount">Number of affected records such as child items, children properties, dead properties, etc.</param>
        /// <param name="message">Human readable status message for debugging.</param>
        /// <param name="exception">Exception that was thrown.</param>
        /// <param name="filteredBy">File system filter.</param>
        public OperationResult(OperationStatus status = OperationStatus.Success, long affectedCount = 0, string message = null, System.Exception exception = null, IFileSystemFilter filteredBy = null)
        {
            this.Status = status;
            this.Count = affectedCount;
            this.Message = message;
            this.Exception = exception;
            this.FilteredBy = filteredBy;
        }

        /// <summary>Is result is Success or not.</summary>
        public bool IsSuccess => this.Status == OperationStatus.Success;

        /// <summary>Operations that were pefrormed during the synchronization request as part of the batch operationsor within the recursive delete or move.</summary>
        public IList<OperationResult> History => m_history;

        /// <summary>Sets status to <see cref="OperationStatus.Success"/>.</summary>
        /// <param name="count">Affected records count.</param>
        /// <param name="message">Human readable status message for debugging.</param>
        /// <returns>Self object.</returns>
        public OperationResult SetSucess(long count = 0, string message = null)
        {
            // Exception and FilteredBy keep their earlier values; an omitted message clears any
            // earlier one.
            this.Status = OperationStatus.Success;
            this.Count = count;
            this.Message = message;
            return this;
        }

        /// <summary>Sets status to <see cref="OperationStatus.Success"/>.</summary>
        /// <param name="count">Affected records count.</param>
        /// <param name="message">Human readable status message for debugging.</param>
        /// <returns>Success operation result.</returns>
        public static OperationResult Success(long count, string message = null)
        {
            return new OperationResult(OperationStatus.Success, count, message);
        }

        /// <summary>Sets status to required status.</summary>
        /// <param name="status">Operation status to set. Should not be <see cref="OperationStatus.Success"></see>.</param>
        /// <param name="message">Human readable status message for debugging.</param>
        /// <returns>Self object.</returns>
        public OperationResult SetFailed(OperationStatus status, string message = null)
        {
            // Count, Exception and FilteredBy are kept. Passing Success here makes IsSuccess true
            // again.
            this.Status = status;
            this.Message = message;
            return this;
        }

        /// <summary>Sets status to <see cref="OperationStatus.Filtered"/>.</summary>
        /// <param name="filter">File system filter.</param>
        /// <returns>Self object.</returns>
        public OperationResult SetFiltered(IFileSystemFilter filter)
        {
            // Message and Count are kept, so a filtered result may still show an earlier message.
            this.Status = OperationStatus.Filtered;
            this.FilteredBy = filter;
            return this;
        }

        /// <summary>Sets status to <see cref="OperationStatus.Exception"/>.</summary>
        /// <param name="ex">Exception that was thrown.</param>
        /// <param name="message">Human readable status message for debugging.</param>
        /// <returns>Self object.</returns>
        public OperationResult SetException(Exception ex, string message = null)
        {
            // Count and FilteredBy keep their earlier values.
            this.Status = OperationStatus.Exception;
            this.Exception = ex;
            this.Message = message;
            return this;
        }

        /// <summary>Merges content of the OperationResult with another Operation.</summary>
        /// <param name="resMerge">Other OperationResult to merge with.</param>
        /// <remarks>Used when batch jobs perform on server and on client side. Response from one side should be merged with the responce from another one.</remarks>
        public void Merge(OperationResult resMerge)
        {
            // ToList takes a snapshot, so merging a result into itself does not change History
            // while it is being enumerated.
            foreach (OperationResult item in resMerge.History.ToList()) this.History.Add(item);
            // Counts are summed here, unlike AddResult, which keeps the larger: 3 merged with 2
            // gives 5.
            this.Count += resMerge.Count;
            // A failed partner replaces status and message but not Exception. A successful partner
            // never clears an earlier failure.
            if (!resMerge.IsSuccess) this.SetFailed(resMerge.Status, resMerge.Message);
        }

        /// <summary>
        /// Add child operation resul to AddResult.History.
        /// </summary>
        /// <param name="result"></param>
        /// <remarks>
        /// While this result is successful, it takes the child's status, message, exception and filter, and the highest count.
        /// A status other than success is never overridden.
        /// </remarks>
        public void AddResult(OperationResult result)
        {
            // The child is recorded in History whatever its status.
            this.History.Add(result);
            // Once any child has fired its after event, this stays true.
            this.AfterEventFired = this.AfterEventFired || result.AfterEventFired;

            // Only a parent that is still successful adopts the child's outcome. The first
            // non-success child therefore fixes the status, and later children cannot hide it.
            if (this.IsSuccess)
            {
                //OperationStatus.Success Should never override any other state.
                this.Status = result.Status;
                // This keeps the highest count, not the sum: children with 3 and 2 added to a
                // parent at 0 leave 3.
                this.Count = (this.Count > result.Count) ? this.Count : result.Count;
                this.Message = result.Message;
                this.Exception = result.Exception;
                this.FilteredBy = result.FilteredBy;
            }
        }
    }
}

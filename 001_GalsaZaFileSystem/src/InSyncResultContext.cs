/*
 * Carries an operation's outcome back to its caller: whether the item is to be marked in sync, and
 * the operation result; both can be set after creation.
 */
using GalsaZa.FileSystem;
using System.Diagnostics;

#nullable enable

namespace GalsaZa.FileSystem
{
    /// <inheritdoc />
    public class InSyncResultContext : IInSyncResultContext
    {
        /// <inheritdoc />
        public bool SetInSync
        {
            get { return setInSync; }
            set { setInSync = value; }
        }

        /// <inheritdoc />
        public OperationResult Result
        {
            get { return result; }
            set { result = value; }
        }

        #region Non Public Members

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool setInSync;
        /// <summary>
        /// Starts as a success result, so a context that no caller changes reports success.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private OperationResult result = new OperationResult(OperationStatus.Success);

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public InSyncResultContext()
        {
            // Defaults to true, so the item is marked in sync unless a caller clears the flag.
            SetInSync = true;
        }

        #endregion
    }
}

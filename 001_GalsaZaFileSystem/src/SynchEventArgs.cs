using System;
using System.Security.Cryptography;

namespace GalsaZa.FileSystem
{
    /// <summary>
    /// Carries both the previous and the new synchronization state so handlers can react to the
    /// transition.
    /// </summary>
    public class SynchEventArgs : EventArgs
    {
        /// <summary>File system synchronization status before the status was changed.</summary>
        public SynchronizationState OldState;

        /// <summary>File system synchronization status.</summary>
        public SynchronizationState NewState;
    }

}

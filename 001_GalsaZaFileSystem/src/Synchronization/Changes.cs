using System.Collections.Generic;

namespace GalsaZa.FileSystem.Synchronization
{
    /// <summary>
    /// Set of changes with a new synchronization token.
    /// </summary>
    public class Changes : List<ChangedItem>, IChanges, IList<ChangedItem>
    {
        string newSyncToken;
        /// <summary>
        /// New synchronization token.
        /// </summary>
        public string NewSyncToken 
        { 
            get => newSyncToken;
            set => newSyncToken = value;
        }
    }

}

using System.Collections.Generic;

namespace GalsaZa.FileSystem.Synchronization
{
    /// <summary>
    /// Set of changes with a new synchronization token.
    /// </summary>
    public interface IChanges : IEnumerable<ChangedItem>
    {
        /// <summary>New synchronization token.</summary>
        string NewSyncToken { get; set; }
    }
}

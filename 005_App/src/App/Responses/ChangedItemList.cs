using System.Collections.Generic;
using GalsaZa.WebDAV.Client;

namespace App.Responses
{
    /// <summary>
    /// Contains changes.
    /// </summary>
    internal class ChangedItemList : List<IChangedItem>, IChanges
    {
        /// <summary>
        /// Token returned by the server for the next sync request.
        /// </summary>
        private string _sNewSyncToken;
        /// <summary>
        /// True when the server held back further changes; the caller should request again with the
        /// new token.
        /// </summary>
        private bool _bMoreResults;

        /// <summary>
        /// New SyncToken.
        /// </summary>
        public string NewSyncToken { get { return _sNewSyncToken; } set { _sNewSyncToken = value; } }

        /// <summary>
        /// The MoreResults element.
        /// </summary>
        public bool MoreResults { get { return _bMoreResults; } set { _bMoreResults = value; } }
    }
}

using System;
using System.Collections.Generic;
using App.Versioning;

namespace GalsaZa.WebDAV.Client
{
    /// <summary>
    /// Marks the classes that build and send one kind of request.
    /// </summary>
    internal interface IDavOperation
    {
    }

    /// <summary>
    /// Kind of item given by its resource type.
    /// </summary>
    public enum ItemType
    {
        Folder,
        File,
        VersionHistory,
    }

    /// <summary>
    /// Depth of a request: the item only, its children too, or the whole tree.
    /// </summary>
    public enum Depth
    {
        Zero,
        One,
        Infinity,
    }

    internal static class DepthExtensions
    {
        /// <summary>
        /// Value of the Depth header.
        /// </summary>
        internal static string ToHeaderValue(this Depth depth)
        {
            return depth == Depth.Zero ? "0" : depth == Depth.One ? "1" : InfinityDepth.Infinity;
        }
    }

    /// <summary>
    /// Search conditions: a like pattern on properties and/or a phrase in the content.
    /// </summary>
    public class SearchQuery
    {
        /// <summary>
        /// Properties to return; all properties when empty.
        /// </summary>
        public List<PropertyName> SelectProperties = new List<PropertyName>();

        /// <summary>
        /// Properties that the like pattern is matched against.
        /// </summary>
        public List<PropertyName> LikeProperties = new List<PropertyName>();

        /// <summary>
        /// Like pattern (% matches any text) and content phrase.
        /// </summary>
        public string Phrase;

        public bool EnableLike;

        public bool EnableContains;
    }

    /// <summary>
    /// Lock token of a locked item, sent in the If header.
    /// </summary>
    public class LockUriTokenPair
    {
        public readonly Uri Href;

        /// <summary>
        /// Token without angle brackets, such as opaquelocktoken:....
        /// </summary>
        public readonly string LockToken;

        public LockUriTokenPair(Uri href, string lockToken)
        {
            Href = href;
            LockToken = lockToken;
        }
    }

    /// <summary>
    /// What happens after an error event; the request fails.
    /// </summary>
    public enum WebDavErrorEventResult
    {
        Fail,
    }
}

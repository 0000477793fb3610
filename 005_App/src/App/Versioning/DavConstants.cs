using System;
using System.Collections.Generic;
using System.Net;
using App.Strings;
using GalsaZa.WebDAV.Client;

namespace App.Versioning
{
    /// <summary>
    /// Contains constants describing WebDAV properties.
    /// </summary>
    internal class DavProperties
    {
        /// <summary>
        /// DAV: namespace.
        /// </summary>
        public const string DavNamespace = "DAV:";

        /// <summary>
        /// HTTP Status. 424 Failed Dependency.
        /// </summary>
        public const HttpStatusCode FailedDependencyStatus = HttpStatusCode.FailedDependency;

        /// <summary>
        /// HTTP Status. 423 Locked.
        /// </summary>
        public const HttpStatusCode LockedStatus = HttpStatusCode.Locked;

        /// <summary>
        /// HTTP Status. 308 Permanent Redirect.
        /// </summary>
        public const HttpStatusCode PermanentRedirectStatus = HttpStatusCode.PermanentRedirect;

        /// <summary>
        /// Every property here uses the same namespace string from the string table. Only the local
        /// names differ.
        /// </summary>
        public static readonly PropertyName DavProperty01 = new PropertyName(StringTable.GetString166(), StringTable.GetString55());
        public static readonly PropertyName DavProperty02 = new PropertyName(StringTable.GetString167(), StringTable.GetString55());
        public static readonly PropertyName DavProperty03 = new PropertyName(StringTable.GetString168(), StringTable.GetString55());
        public static readonly PropertyName DavProperty04 = new PropertyName(StringTable.GetString169(), StringTable.GetString55());
        public static readonly PropertyName DavProperty05 = new PropertyName(StringTable.GetString170(), StringTable.GetString55());
        public static readonly PropertyName DavProperty06 = new PropertyName(StringTable.GetString171(), StringTable.GetString55());
        public static readonly PropertyName DavProperty07 = new PropertyName(StringTable.GetString172(), StringTable.GetString55());
        public static readonly PropertyName DavProperty08 = new PropertyName(StringTable.GetString173(), StringTable.GetString55());
        public static readonly PropertyName DavProperty09 = new PropertyName(StringTable.GetString174(), StringTable.GetString55());
        public static readonly PropertyName DavProperty10 = new PropertyName(StringTable.GetString175(), StringTable.GetString55());
        public static readonly PropertyName DavProperty11 = new PropertyName(StringTable.GetString176(), StringTable.GetString55());
        public static readonly PropertyName DavProperty12 = new PropertyName(StringTable.GetString177(), StringTable.GetString55());
        public static readonly PropertyName DavProperty13 = new PropertyName(StringTable.GetString178(), StringTable.GetString55());
        public static readonly PropertyName DavProperty14 = new PropertyName(StringTable.GetString179(), StringTable.GetString55());
        public static readonly PropertyName DavProperty15 = new PropertyName(StringTable.GetString180(), StringTable.GetString55());
        public static readonly PropertyName DavProperty16 = new PropertyName(StringTable.GetString181(), StringTable.GetString55());
        public static readonly PropertyName DavProperty17 = new PropertyName(StringTable.GetString182(), StringTable.GetString55());
        public static readonly PropertyName DavProperty18 = new PropertyName(StringTable.GetString183(), StringTable.GetString55());
        public static readonly PropertyName DavProperty19 = new PropertyName(StringTable.GetString184(), StringTable.GetString55());
        public static readonly PropertyName DavProperty20 = new PropertyName(StringTable.GetString185(), StringTable.GetString55());
        public static readonly PropertyName DavProperty21 = new PropertyName(StringTable.GetString186(), StringTable.GetString55());
        public static readonly PropertyName DavProperty22 = new PropertyName(StringTable.GetString187(), StringTable.GetString55());
        public static readonly PropertyName DavProperty23 = new PropertyName(StringTable.GetString188(), StringTable.GetString55());

        /// <summary>
        /// Key strings come from the string table. Their values are not shown here.
        /// </summary>
        public static readonly string FirstPropertyKey = StringTable.GetString189();

        public static readonly string SecondPropertyKey = StringTable.GetString190();

        /// <summary>
        /// The order of this list is the order in which the properties are requested. Each entry
        /// must be declared above this field, because static fields initialize in textual order and
        /// a later one would still be null here.
        /// </summary>
        public static readonly List<PropertyName> SelectedPropertyNames = new List<PropertyName>(new PropertyName[]
        {
            DavProperty08, DavProperty06, DavProperty12, DavProperty09, DavProperty10, DavProperty11,
            DavProperty17, DavProperty02, DavProperty03, DavProperty13, DavProperty20
        });
    }

    /// <summary>
    /// Contains names of WebDAV properties.
    /// </summary>
    internal class DavPropertyNames
    {
        /// <summary>
        /// Local names in the DAV: namespace. These strings are compared exactly, so they must keep
        /// lowercase hyphenated spelling.
        /// </summary>
        internal const string AutoVersion = "auto-version";
        internal const string CheckedIn = "checked-in";
        internal const string CheckedOut = "checked-out";
        internal const string CheckoutSet = "checkout-set";
        internal const string Collection = "collection";
        internal const string Comment = "comment";
        internal const string CreatorDisplayName = "creator-displayname";
        internal const string PredecessorSet = "predecessor-set";
        internal const string RootVersion = "root-version";
        internal const string SuccessorSet = "successor-set";
        internal const string VersionName = "version-name";
        internal const string VersionHistory = "version-history";
        internal const string VersionSet = "version-set";
        internal const string SupportedReportSet = "supported-report-set";
        internal const string CreationDate = "creationdate";
        internal const string DisplayName = "displayname";
        internal const string ContentLength = "getcontentlength";
        internal const string ContentType = "getcontenttype";
        internal const string ETag = "getetag";
        internal const string LastModified = "getlastmodified";
        internal const string LockDiscovery = "lockdiscovery";
        internal const string QuotaAvailableBytes = "quota-available-bytes";
        internal const string QuotaUsedBytes = "quota-used-bytes";
        internal const string ResourceType = "resourcetype";
        internal const string Source = "source";
        internal const string SupportedLock = "supportedlock";
    }

    /// <summary>
    /// Contains names of HTTP and WebDAV methods.
    /// </summary>
    internal class HttpMethodNames
    {
        /// <summary>
        /// COPY, WebDAV method.
        /// </summary>
        internal const string Copy = "COPY";

        /// <summary>
        /// DELETE, WebDAV method, RFC2518.
        /// </summary>
        internal const string Delete = "DELETE";

        /// <summary>
        /// GET, HTTP method.
        /// </summary>
        internal const string Get = "GET";

        /// <summary>
        /// HEAD, HTTP method.
        /// </summary>
        internal const string Head = "HEAD";

        /// <summary>
        /// LOCK, WebDAV method.
        /// </summary>
        internal const string Lock = "LOCK";

        /// <summary>
        /// MKCOL, WebDAV method.
        /// </summary>
        internal const string MakeCollection = "MKCOL";

        /// <summary>
        /// MOVE, WebDAV method.
        /// </summary>
        internal const string Move = "MOVE";

        /// <summary>
        /// OPTIONS, HTTP method.
        /// </summary>
        internal const string Options = "OPTIONS";

        /// <summary>
        /// POST, HTTP method.
        /// </summary>
        internal const string Post = "POST";

        /// <summary>
        /// PROPFIND, WebDAV method.
        /// </summary>
        internal const string PropFindMethod = "PROPFIND";

        /// <summary>
        /// PROPPATCH, WebDAV method.
        /// </summary>
        internal const string PropPatch = "PROPPATCH";

        /// <summary>
        /// PUT, HTTP method.
        /// </summary>
        internal const string Put = "PUT";

        /// <summary>
        /// SEARCH, WebDAV method.
        /// </summary>
        internal const string Search = "SEARCH";

        /// <summary>
        /// UNLOCK, WebDAV method.
        /// </summary>
        internal const string Unlock = "UNLOCK";

        /// <summary>
        /// CHECKIN, WebDAV method.
        /// </summary>
        internal const string CheckIn = "CHECKIN";

        /// <summary>
        /// CHECKOUT, WebDAV method.
        /// </summary>
        internal const string CheckOut = "CHECKOUT";

        /// <summary>
        /// REPORT WebDAV method.
        /// </summary>
        internal const string Report = "REPORT";

        /// <summary>
        /// UNCHECKOUT WebDAV method.
        /// </summary>
        internal const string UncheckOut = "UNCHECKOUT";

        /// <summary>
        /// UPDATE WebDAV method.
        /// </summary>
        internal const string Update = "UPDATE";

        /// <summary>
        /// VERSION-CONTROL WebDAV method.
        /// </summary>
        internal const string VersionControl = "VERSION-CONTROL";

        /// <summary>
        /// Internal WebDAV .NET library method.
        /// </summary>
        internal const string CancelUpload = "CANCELUPLOAD";
    }

    /// <summary>
    /// Contains names of WebDAV XML elements.
    /// </summary>
    internal class XmlElementNames
    {
        /// <summary>
        /// ActiveLock tag.
        /// </summary>
        internal const string ActiveLock = "activelock";

        /// <summary>
        /// Allprop property.
        /// </summary>
        internal const string AllProp = "allprop";

        /// <summary>
        /// Tag.
        /// </summary>
        internal const string CheckoutCheckin = "checkout-checkin";

        /// <summary>
        /// Tag.
        /// </summary>
        internal const string CheckoutUnlockedCheckin = "checkout-unlocked-checkin";

        /// <summary>
        /// Checkout tag.
        /// </summary>
        internal const string Checkout = "checkout";

        /// <summary>
        /// Depth tag.
        /// </summary>
        internal const string Depth = "depth";

        /// <summary>
        /// WebDAV Exclusive tag.
        /// </summary>
        internal const string Exclusive = "exclusive";

        /// <summary>
        /// href attribute.
        /// </summary>
        internal const string Href = "href";

        /// <summary>
        /// Tag.
        /// </summary>
        internal const string KeepAlive = "keepalive";

        /// <summary>
        /// Tag.
        /// </summary>
        internal const string LockedCheckout = "locked-checkout";

        /// <summary>
        /// Tag.
        /// </summary>
        internal const string LockEntry = "lockentry";

        /// <summary>
        /// Lock info tag.
        /// </summary>
        internal const string LockInfo = "lockinfo";

        /// <summary>
        /// Tag.
        /// </summary>
        internal const string LockScope = "lockscope";

        /// <summary>
        /// Tag.
        /// </summary>
        internal const string LockToken = "locktoken";

        /// <summary>
        /// Tag.
        /// </summary>
        internal const string LockType = "locktype";

        /// <summary>
        /// Tag.
        /// </summary>
        internal const string MustBeCheckedIn = "must-be-checked-in";

        /// <summary>
        /// Tag.
        /// </summary>
        internal const string MustBeCheckedOut = "must-be-checked-out";

        /// <summary>
        /// Owner tag.
        /// </summary>
        internal const string Owner = "owner";

        /// <summary>
        /// Prop tag.
        /// </summary>
        internal const string Prop = "prop";

        /// <summary>
        /// Tag.
        /// </summary>
        internal const string PropertyBehavior = "propertybehavior";

        /// <summary>
        /// PropertyUpdate tag.
        /// </summary>
        internal const string PropertyUpdate = "propertyupdate";

        /// <summary>
        /// Propfind tag.
        /// </summary>
        internal const string PropFind = "propfind";

        /// <summary>
        /// Propname tag.
        /// </summary>
        internal const string PropName = "propname";

        /// <summary>
        /// Propstat tag.
        /// </summary>
        internal const string PropStat = "propstat";

        /// <summary>
        /// Remove tag.
        /// </summary>
        internal const string Remove = "remove";

        /// <summary>
        /// Response tag.
        /// </summary>
        internal const string Response = "response";

        /// <summary>
        /// Tag.
        /// </summary>
        internal const string ResponseDescription = "responsedescription";

        /// <summary>
        /// Tag.
        /// </summary>
        internal const string Set = "set";

        /// <summary>
        /// Tag.
        /// </summary>
        internal const string Shared = "shared";

        /// <summary>
        /// Status tag.
        /// </summary>
        internal const string Status = "status";

        /// <summary>
        /// Tag.
        /// </summary>
        internal const string Timeout = "timeout";

        /// <summary>
        /// Version tag.
        /// </summary>
        internal const string Version = "version";

        /// <summary>
        /// Tag.
        /// </summary>
        internal const string VersionTree = "version-tree";

        /// <summary>
        /// Update tag.
        /// </summary>
        internal const string Update = "update";

        /// <summary>
        /// Write lock tag.
        /// </summary>
        internal const string Write = "write";

        /// <summary>
        /// Sync-collection tag.
        /// </summary>
        internal const string SyncCollection = "sync-collection";

        /// <summary>
        /// Sync-token tag.
        /// </summary>
        internal const string SyncToken = "sync-token";

        /// <summary>
        /// Sync-level tag.
        /// </summary>
        internal const string SyncLevel = "sync-level";

        /// <summary>
        /// Limit tag.
        /// </summary>
        internal const string Limit = "limit";

        /// <summary>
        /// Nresults tag.
        /// </summary>
        internal const string NResults = "nresults";

        /// <summary>
        /// Offset tag.
        /// </summary>
        internal const string Offset = "offset";
    }

    /// <summary>
    /// Contains constants for WebDAV headers.
    /// </summary>
    internal class HttpHeaderNames
    {
        /// <summary>
        /// 'Accept-Ranges' HTTP header.
        /// </summary>
        internal const string AcceptRanges = "Accept-Ranges";

        /// <summary>
        /// 'If' HTTP header.
        /// </summary>
        internal const string IfHeader = "If";

        /// <summary>
        /// 'If-Modified-Since' HTTP header.
        /// </summary>
        internal const string IfModifiedSince = "If-Modified-Since";

        /// <summary>
        /// 'If-None-Match' WebDAV header.
        /// </summary>
        internal const string IfNoneMatch = "If-None-Match";

        /// <summary>
        /// 'If-Match' WebDAV header.
        /// </summary>
        internal const string IfMatch = "If-Match";

        /// <summary>
        /// 'If-Range' WebDAV header.
        /// </summary>
        internal const string IfRange = "If-Range";

        /// <summary>
        /// 'Lock-Token' WebDAV header.
        /// </summary>
        internal const string LockTokenHeader = "Lock-Token";

        /// <summary>
        /// 'Range' HTTP header.
        /// </summary>
        internal const string RangeHeader = "Range";

        /// <summary>
        /// 'Timeout' WebDAV Lock Request Timeout header.
        /// </summary>
        internal const string TimeoutHeader = "Timeout";

        /// <summary>
        /// 'ETag' WebDAV header.
        /// </summary>
        internal const string ETagHeader = "ETag";

        /// <summary>
        /// 'Depth' WebDAV header.
        /// </summary>
        internal const string DepthHeader = "Depth";

        /// <summary>
        /// 'Destination' WebDAV header.
        /// </summary>
        internal const string DestinationHeader = "Destination";

        /// <summary>
        /// 'Overwrite' WebDAV header.
        /// </summary>
        internal const string OverwriteHeader = "Overwrite";

        /// <summary>
        /// 'MS-Author-Via' HTTP header.
        /// </summary>
        internal const string MsAuthorVia = "MS-Author-Via";

        /// <summary>
        /// 'Content-length' HTTP header.
        /// </summary>
        internal const string ContentLengthHeader = "Content-Length";

        /// <summary>
        /// 'Content-type' WebDAV header.
        /// </summary>
        internal const string ContentTypeHeader = "Content-Type";

        /// <summary>
        /// 'User-Agent' HTTP header.
        /// </summary>
        internal const string UserAgent = "User-Agent";
    }

    /// <summary>
    /// WebDAV header values.
    /// </summary>
    internal class InfinityDepth
    {
        /// <summary>
        /// 'Depth' header value, 'infinity'.
        /// </summary>
        internal const string Infinity = "infinity";
    }
}

using System.Xml;

namespace App.Versioning
{
    /// <summary>
    /// HTTP header names and parts read by the responses and the cookie handler.
    /// </summary>
    internal static class Constants
    {
        internal const string ContentType = HttpHeaderNames.ContentTypeHeader;
        internal const string Charset = "charset=";
        internal const string Cookie = "Cookie";
    }

    /// <summary>
    /// Settings of the readers that parse server replies; the parsers read asynchronously.
    /// </summary>
    internal static class ParserSettings
    {
        internal static readonly XmlReaderSettings ReaderSettings = new XmlReaderSettings { Async = true };
    }

    /// <summary>
    /// Release date of this build, which a licence must cover.
    /// </summary>
    internal static class DateOfRelease
    {
        internal static string sReleaseDate = "2026-08-01";
    }
}

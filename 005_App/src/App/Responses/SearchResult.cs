/*
 * Sends a search request over a WebDAV session and parses the multistatus reply into a
 * SearchResult. SearchAsync builds the request, registers WriteQueryAsync as the body writer, sets
 * the method and content type, then reads the response stream into the MultiStatusResult held by
 * the returned instance. WriteQueryAsync streams the query as XML whose nesting depends on the
 * SearchQuery flags, so its start and end calls must stay balanced.
 */
namespace App.Responses
{
  using App.Strings;
  using App.Versioning;
  using GalsaZa.WebDAV.Client;
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Net.Http;
  using System.Net.Http.Headers;
  using System.Text;
  using System.Threading;
  using System.Threading.Tasks;
  using System.Xml;

  internal class SearchResult : IDavOperation
  {
    public readonly MultiStatusResult Multistatus;

    /// <summary>
    /// Private, so instances are only created by SearchAsync after a reply has been parsed.
    /// </summary>
    private SearchResult(MultiStatusResult multistatus)
    {
      this.Multistatus = multistatus;
    }

    /// <summary>
    /// headers defaults to null and is passed to AddHeaders unchanged; cancellationToken reaches
    /// only GetResponseAsync, not the body writer or the parsing.
    /// </summary>
    public static async System.Threading.Tasks.Task<SearchResult> SearchAsync(
      WebDavSession session,
      Uri uri,
      SearchQuery query,
      IDictionary<string, string> headers = null,
      CancellationToken cancellationToken = default (CancellationToken))
    {
      using (DavRequest request = session.CreateRequest(uri, null, null))
      {
        // The writer captures session and query and writes the body only when the request is sent,
        // using session.ContentEncoding so the bytes match the charset declared below.
        request.SetContentWriter(async (stream, content, context) => await SearchResult.WriteQueryAsync(stream, session.ContentEncoding, query));
        request.AddHeaders(headers);
        request.Method = StringTable.GetString284();
        // The charset part is the encoding's WebName, for example "utf-8" when the session uses
        // UTF-8.
        request.ContentType = string.Concat(StringTable.GetString252(), session.ContentEncoding.WebName);
        // The reply is decoded with the response's own ContentEncoding, not the session's, and the
        // using chain disposes the reader, stream and response before the request.
        using (HttpResponseWrapper response = await request.GetResponseAsync(cancellationToken))
        using (Stream stream = await response.ReadContentStreamAsync())
        using (StreamReader reader = new StreamReader(stream, response.ContentEncoding))
        {
          // Parsing finishes inside the using blocks, so the result is complete before the stream
          // is disposed.
          return new SearchResult(await MultiStatusResult.LoadAsync(reader, uri, true, session.IIS6SSLSupport));
        }
      }
    }

    private static async System.Threading.Tasks.Task WriteQueryAsync(
      Stream stream,
      Encoding encoding,
      SearchQuery query)
    {
      // Async must be true or the XmlWriter async calls below throw InvalidOperationException;
      // Encoding also sets the declared encoding of the document.
      XmlWriterSettings settings = new XmlWriterSettings();
      settings.Encoding = encoding;
      settings.Async = true;
      using (XmlWriter writer = XmlWriter.Create(stream, settings))
      {
        await writer.WriteStartDocumentAsync();
        await writer.WriteStartElementAsync(StringTable.GetString269(), StringTable.GetString285(), StringTable.GetString55());
        await writer.WriteStartElementAsync(StringTable.GetString269(), StringTable.GetString286(), StringTable.GetString55());
        await writer.WriteStartElementAsync(StringTable.GetString269(), StringTable.GetString287(), StringTable.GetString55());
        await writer.WriteStartElementAsync(StringTable.GetString269(), StringTable.GetString220(), StringTable.GetString55());
        // A null or empty selection writes one fixed empty element instead of listing property
        // names.
        if (query.SelectProperties == null || query.SelectProperties.Count == 0)
        {
          await writer.WriteStartElementAsync(StringTable.GetString269(), StringTable.GetString274(), StringTable.GetString55());
          await writer.WriteEndElementAsync();
        }
        else
        {
          foreach (PropertyName current in query.SelectProperties)
          {
            // Each property element uses the shared prefix from GetString269 but its own namespace
            // URI.
            await writer.WriteStartElementAsync(StringTable.GetString269(), current.Name, current.NamespaceUri);
            await writer.WriteEndElementAsync();
          }
        }
        await writer.WriteEndElementAsync();
        // The select element is closed before the condition, which stands beside it.
        await writer.WriteEndElementAsync();
        await writer.WriteStartElementAsync(StringTable.GetString269(), StringTable.GetString288(), StringTable.GetString55());
        // With both flags set, an extra element wraps both tests and is closed at the matching
        // check below; with one flag its test sits directly in the condition, and with neither the
        // condition is empty.
        if (query.EnableLike && query.EnableContains)
          await writer.WriteStartElementAsync(StringTable.GetString269(), StringTable.GetString289(), StringTable.GetString55());
        if (query.EnableLike)
        {
          await writer.WriteStartElementAsync(StringTable.GetString269(), StringTable.GetString290(), StringTable.GetString55());
          await writer.WriteStartElementAsync(StringTable.GetString269(), StringTable.GetString220(), StringTable.GetString55());
          // Null LikeProperties is treated as an empty list, leaving that inner element with no
          // children.
          List<PropertyName> propertyNameList = query.LikeProperties;
          if (propertyNameList == null)
            propertyNameList = new List<PropertyName>();
          foreach (PropertyName current in propertyNameList)
          {
            await writer.WriteStartElementAsync(StringTable.GetString269(), current.Name, current.NamespaceUri);
            await writer.WriteEndElementAsync();
          }
          await writer.WriteEndElementAsync();
          await writer.WriteStartElementAsync(StringTable.GetString269(), StringTable.GetString291(), StringTable.GetString55());
          // WriteStringAsync escapes markup characters in Phrase; the same phrase feeds both
          // tests.
          await writer.WriteStringAsync(query.Phrase);
          await writer.WriteEndElementAsync();
          await writer.WriteEndElementAsync();
        }
        if (query.EnableContains)
        {
          await writer.WriteStartElementAsync(StringTable.GetString269(), StringTable.GetString292(), StringTable.GetString55());
          await writer.WriteStringAsync(query.Phrase);
          await writer.WriteEndElementAsync();
        }
        if (query.EnableLike && query.EnableContains)
          await writer.WriteEndElementAsync();
        // These three closes match the condition element and the two outer elements opened
        // before select, in reverse order.
        await writer.WriteEndElementAsync();
        await writer.WriteEndElementAsync();
        await writer.WriteEndElementAsync();
        await writer.WriteEndDocumentAsync();
      }
    }
  }
}

/*
 * Sends a request whose body is an XML document listing the caller's property names, then wraps
 * the parsed reply. Fetch creates a request from the session and registers a callback that writes
 * the body. It then sets the headers, method and content type, and awaits the response. A
 * non-success status raises WebDavHttpException. Otherwise the whole body is read into a string
 * and passed to MultiStatusResult.LoadAsync, whose result becomes Result. The constructor is
 * private, so instances come only from Fetch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

using GalsaZa.WebDAV.Client;
using GalsaZa.WebDAV.Client.Exceptions;
using App.Strings;
using App.Versioning;

namespace App.Responses
{
    /// <summary>
    /// Result of a named-properties request.
    /// </summary>
    internal class NamedPropertiesResult : IDavOperation
    {
        /// <summary>
        /// Parsed server response.
        /// </summary>
        public readonly ResponseBase Result;

        private NamedPropertiesResult(ResponseBase result)
        {
            Result = result;
        }

        /// <summary>
        /// Requests the listed properties of an item.
        /// </summary>
        /// <param name="session">Session to send the request with.</param>
        /// <param name="uri">Item URI.</param>
        /// <param name="properties">Property names to retrieve.</param>
        /// <param name="headers">Extra HTTP headers to send to server.</param>
        /// <param name="cancellationToken">Propagates notification that the request should be canceled.</param>
        /// <exception cref="WebDavHttpException">Thrown when the server did not return a success status.</exception>
        public static async Task<NamedPropertiesResult> Fetch(WebDavSession session, Uri uri, PropertyName[] properties, IDictionary<string, string> headers = null, CancellationToken cancellationToken = default)
        {
            using (DavRequest request = session.CreateRequest(uri, null, null))
            {
                // The body is produced by this callback, which writes straight to the request
                // stream it is given rather than to a prebuilt buffer.
                request.SetContentWriter(async (Stream requestStream, HttpContent content, TransportContext context) =>
                {
                    XmlWriterSettings settings = new XmlWriterSettings();
                    // The writer encodes with session.ContentEncoding, the same encoding whose
                    // WebName ends the content type below, so the declared charset matches the
                    // bytes sent.
                    settings.Encoding = session.ContentEncoding;
                    settings.Async = true;
                    using (XmlWriter writer = XmlWriter.Create(requestStream, settings))
                    {
                        await writer.WriteStartDocumentAsync();
                        await writer.WriteStartElementAsync(StringTable.GetString269(), StringTable.GetString307(), StringTable.GetString55());

                        //The list of requested property names
                        await writer.WriteStartElementAsync(String.Empty, StringTable.GetString220(), StringTable.GetString55());
                        // Each name becomes an empty element in its own NamespaceUri, so
                        // properties from different namespaces can share one request; an empty
                        // array yields an empty list element.
                        foreach (PropertyName propertyName in properties)
                        {
                            await writer.WriteStartElementAsync(String.Empty, propertyName.Name, propertyName.NamespaceUri);
                            await writer.WriteEndElementAsync();
                        }
                        await writer.WriteEndElementAsync();

                        // Closes the root element, after the list element was closed by the call
                        // above.
                        await writer.WriteEndElementAsync();
                        await writer.WriteEndDocumentAsync();
                    }
                });

                request.AddHeaders(headers);
                request.Method = StringTable.GetString283();
                request.ContentType = StringTable.GetString252() + session.ContentEncoding.WebName;

                using (HttpResponseWrapper response = await request.GetResponseAsync(cancellationToken))
                {
                    // The status is checked before any body is read, so an error reply is never
                    // handed to the multistatus parser.
                    if (!response.Status.IsSuccess())
                    {
                        throw new WebDavHttpException(DavMessages.GetRequestFailedMessage(), uri, null, response.Status, StringTable.GetString283(), null);
                    }
                    using (Stream responseStream = await response.ReadContentStreamAsync())
                    using (StreamReader reader = new StreamReader(responseStream, response.ContentEncoding))
                    {
                        // The full response is buffered as a string because LoadAsync takes text,
                        // not a stream.
                        string serverXmlResponse = await reader.ReadToEndAsync();
                        return new NamedPropertiesResult(await MultiStatusResult.LoadAsync(serverXmlResponse, uri));
                    }
                }
            }
        }
    }
}

/*
 * Sends one request for resource properties through a WebDAV session and wraps the parsed
 * multi-status reply. The request body is not written up front: a writer delegate is registered on
 * the request and produces the XML body from the same session encoding that the content type
 * header names. The response stream is read with the encoding the response reports and is handed
 * to MultiStatusResult. The request, the response, the stream and the reader are all disposed when
 * the call returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using App.Strings;
using App.Versioning;
using GalsaZa.WebDAV.Client;

namespace App.Responses {
    /// <summary>
    /// Instances come only from the static methods, so Response always holds a parsed reply.
    /// </summary>
    internal class PropertiesResult : IDavOperation {
        public readonly ResponseBase Response;

        private PropertiesResult(ResponseBase response) {
            Response = response;
        }

        /// <summary>
        /// Same as GetPropertiesWithFlag with includeValues false, so values load only for PropName
        /// requests.
        /// </summary>
        public static async Task<PropertiesResult> GetProperties(WebDavSession session, Uri requestUri, PropFindType requestType, PropertyName[] properties, long? offset, long? limit, Depth depth, IDictionary<string, string> headers = null, CancellationToken cancellation = default(CancellationToken)) {
            return await GetPropertiesWithFlag(session, requestUri, requestType, properties, offset, limit, depth, false, headers, cancellation);
        }

        public static async Task<PropertiesResult> GetPropertiesWithFlag(WebDavSession session, Uri requestUri, PropFindType requestType, PropertyName[] properties, long? offset, long? limit, Depth depth, bool includeValues, IDictionary<string, string> headers = null, CancellationToken cancellation = default(CancellationToken)) {
            using(DavRequest request = session.CreateRequest(requestUri, null, null)) {
                // The lambda runs when the request writes its body, and it uses the session
                // encoding captured here.
                request.SetContentWriter(async (body, content, context) => await WriteRequestBody(body, session.ContentEncoding, requestType, properties, offset, limit));
                request.Method = StringTable.GetString268();
                // The depth goes out as a header value, and the caller's extra headers are added
                // after it.
                request.Headers.Add(StringTable.GetString257(), depth.ToHeaderValue());
                request.AddHeaders(headers);
                // The charset suffix comes from the same session encoding that the XML writer
                // declares, so the header and the body agree.
                request.ContentType = StringTable.GetString252() + session.ContentEncoding.WebName;
                using(HttpResponseWrapper response = await request.GetResponseAsync(cancellation))
                using(Stream stream = await response.ReadContentStreamAsync())
                using(StreamReader reader = new StreamReader(stream, response.ContentEncoding)) {
                    // Values are kept when the caller asks for them or when the request is
                    // PropName.
                    return new PropertiesResult(await MultiStatusResult.LoadAsync(reader, requestUri, includeValues || requestType == PropFindType.PropName, session.IIS6SSLSupport));
                }
            }
        }

        /// <summary>
        /// Writes a root element that holds an optional paging element and then one selector that
        /// depends on requestType.
        /// </summary>
        private static async Task WriteRequestBody(Stream stream, Encoding encoding, PropFindType requestType, PropertyName[] propertyNames, long? offset, long? limit) {
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.Encoding = encoding;
            xmlWriterSettings.Async = true;
            using(XmlWriter xml = XmlWriter.Create(stream, xmlWriterSettings)) {
                await xml.WriteStartDocumentAsync();
                await xml.WriteStartElementAsync(StringTable.GetString269(), StringTable.GetString270(), StringTable.GetString55());
                // The paging element appears when either bound is set and holds only the bounds
                // that have values, limit first. For example, offset 20 with no limit writes a
                // single offset child.
                if(offset.HasValue || limit.HasValue) {
                    await xml.WriteStartElementAsync(StringTable.GetString269(), StringTable.GetString271(), StringTable.GetString55());
                    if(limit.HasValue) {
                        await xml.WriteElementStringAsync(StringTable.GetString269(), StringTable.GetString272(), null, limit.Value.ToString());
                    }
                    if(offset.HasValue) {
                        await xml.WriteElementStringAsync(StringTable.GetString269(), StringTable.GetString273(), null, offset.Value.ToString());
                    }
                    await xml.WriteEndElementAsync();
                }
                // A requestType outside the two enum members writes nothing inside the root.
                switch(requestType) {
                    case PropFindType.AllProp:
                        // A null or empty name list writes one empty selector element instead of a
                        // list.
                        if(propertyNames == null || propertyNames.Length == 0) {
                            await xml.WriteStartElementAsync(string.Empty, StringTable.GetString274(), StringTable.GetString55());
                            await xml.WriteEndElementAsync();
                        }
                        else {
                            // Each requested property becomes an empty element in its own
                            // namespace with no prefix.
                            await xml.WriteStartElementAsync(string.Empty, StringTable.GetString220(), StringTable.GetString55());
                            foreach(PropertyName propertyName in propertyNames) {
                                await xml.WriteStartElementAsync(string.Empty, propertyName.Name, propertyName.NamespaceUri);
                                await xml.WriteEndElementAsync();
                            }
                            await xml.WriteEndElementAsync();
                        }
                        break;
                    case PropFindType.PropName:
                        await xml.WriteStartElementAsync(string.Empty, StringTable.GetString275(), StringTable.GetString55());
                        await xml.WriteEndElementAsync();
                        break;
                }
                await xml.WriteEndElementAsync();
                await xml.WriteEndDocumentAsync();
            }
        }

        /// <summary>
        /// AllProp is 0, so a default value selects it.
        /// </summary>
        public enum PropFindType : int {
            AllProp = 0,
            PropName = 1,
        }
    }
}

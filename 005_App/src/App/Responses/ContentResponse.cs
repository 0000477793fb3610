/*
 * Adapts a WebDAV client HTTP response to IResponse: the status description and one header value
 * are copied when the object is built, while headers, status and body are read from the wrapped
 * response each time they are asked for.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Xml.Schema;
using GalsaZa.WebDAV.Client;
using App.Strings;
using App.Versioning;


namespace App.Responses
{
	/// <inheritdoc />
	class ContentResponse : IResponse
    {
        public readonly string Description;

        private readonly HttpResponseWrapper response;
        private readonly string href;

        public ContentResponse(HttpResponseWrapper httpResponse)
        {
            response = httpResponse;
            Description = httpResponse.Status.Description;
            // The header name comes from the string table, and its value is stored here once for
            // GetHref.
            href = httpResponse.GetHeaderValue(StringTable.GetString227());
        }


        public HttpResponseHeaders Headers
        {
            get
            {
                return response.GetResponseHeaders();
            }
        }

        public HttpStatus Status
        {
            get
            {
                return response.Status;
            }
        }

        /// <summary>
        /// Each call asks the wrapper for the content stream again rather than caching one.
        /// </summary>
        public async System.Threading.Tasks.Task<Stream> GetContent()
        {
            return await response.ReadContentStreamAsync();
        }

        public string GetHref()
        {
            return href;
        }
    }
}

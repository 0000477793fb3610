using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using App.Versioning;
using GalsaZa.WebDAV.Client;

namespace App.Responses
{
    /// <summary>
    /// Represents http response.
    /// </summary>
    internal partial class HttpResponseWrapper : IResponse
    {
        /// <summary>
        /// Gets http response headers.
        /// </summary>
        public HttpResponseHeaders GetResponseHeaders()
        {
            return response.Headers;
        }

        public HttpResponseHeaders Headers => GetResponseHeaders();

        public HttpStatus Status => GetStatus();

        /// <summary>
        /// Gets the first value of a response header.
        /// </summary>
        /// <param name="name">Header name.</param>
        /// <returns>Header value or null if the specified header was not found. </returns>
        public string GetHeaderValue(string name)
        {
            // GetValues throws when the header is absent, and any exception here is swallowed so
            // that callers get null instead.
            try
            {
                string[] value = GetResponseHeaders().GetValues(name).ToArray();
                // Only the first value is returned when a header has several.
                if (value.Length > 0)
                {
                    return value[0];
                }
            }
            catch { }
            return null;
        }

        private readonly HttpResponseMessage response;

        /// <summary>
        /// Creates instance of an <see cref="HttpResponseWrapper" /> class.
        /// </summary>
        /// <param name="httpResponseMessage">Response.</param>
        public HttpResponseWrapper(HttpResponseMessage httpResponseMessage)
        {
            this.response = httpResponseMessage;
        }

        /// <summary>
        /// Gets class with http response status info.
        /// </summary>
        public HttpStatus GetStatus()
        {
            // The cast keeps codes that have no named HttpStatusCode member.
            return new HttpStatus((int)response.StatusCode, response.ReasonPhrase);
        }

        /// <summary>
        /// Returns Stream from the body of an http response.
        /// </summary>
        /// <returns>Stream from the body of an http response.</returns>
        public async Task<Stream> ReadContentStreamAsync()
        {
            // The stream belongs to the response content, so disposing this wrapper also ends the
            // stream.
            return await response.Content.ReadAsStreamAsync();
        }

        /// <summary>
        /// Gets character set encoding.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public Encoding ContentEncoding
        {
            get
            {
                string contentType = response.Content.Headers.TryGetValues(Constants.ContentType, out var values) ? values.First() : null;
                if (!String.IsNullOrEmpty(contentType))
                {
                    int iCharSet;
                    if ((iCharSet = contentType.IndexOf(Constants.Charset, StringComparison.InvariantCultureIgnoreCase)) > -1)
                    {
                        // Everything from 8 characters past the match to the end is used as the
                        // encoding name, with double quotes trimmed. Encoding.GetEncoding throws
                        // for a name it does not know.
                        return Encoding.GetEncoding(contentType.Substring(iCharSet + Constants.Charset.Length).Trim(new Char[] { '"' }));
                    }
                }
                // UTF-8 is used when there is no content type or it names no charset.
                return Encoding.UTF8;
            }
        }

    }
}

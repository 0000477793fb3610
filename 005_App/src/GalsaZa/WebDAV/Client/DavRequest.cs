using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using App.Responses;
using App.Versioning;

namespace GalsaZa.WebDAV.Client
{
    /// <summary>
    /// One request of a <see cref="WebDavSession"/>: method, headers and a body written by a callback when it is sent.
    /// </summary>
    internal class DavRequest : IDisposable
    {
        private readonly WebDavSession session;
        private readonly HttpRequestMessage message;
        private Func<Stream, HttpContent, TransportContext, Task> contentWriter;

        public string Method { get; set; } = HttpMethodNames.Get;

        public string ContentType { get; set; }

        public long? ContentLength { get; set; }

        public string IfMatch { get; set; }

        /// <summary>
        /// Content-Range of the body: first byte, last byte and total length.
        /// </summary>
        public List<long> Ranges { get; set; }

        public HttpRequestHeaders Headers => message.Headers;

        internal DavRequest(WebDavSession session, Uri uri)
        {
            this.session = session;
            message = new HttpRequestMessage(HttpMethod.Get, uri);
        }

        public void SetContentWriter(Func<Stream, HttpContent, TransportContext, Task> writer)
        {
            contentWriter = writer;
        }

        public void AddHeaders(IDictionary<string, string> headers)
        {
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> header in headers)
                {
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
        }

        public Task<HttpResponseWrapper> GetResponseAsync(CancellationToken cancellationToken)
        {
            message.Method = new HttpMethod(Method);
            if (contentWriter != null)
            {
                message.Content = new WriterContent(contentWriter);
                if (ContentType != null)
                {
                    message.Content.Headers.TryAddWithoutValidation(HttpHeaderNames.ContentTypeHeader, ContentType);
                }
                message.Content.Headers.ContentLength = ContentLength;
                if (Ranges != null)
                {
                    message.Content.Headers.ContentRange = new ContentRangeHeaderValue(Ranges[0], Ranges[1], Ranges[2]);
                }
            }
            if (IfMatch != null)
            {
                message.Headers.TryAddWithoutValidation(HttpHeaderNames.IfMatch, IfMatch);
            }
            return session.SendAsync(message, cancellationToken);
        }

        public void Dispose()
        {
            message.Dispose();
        }

        /// <summary>
        /// Body that the request's callback writes straight to the connection.
        /// </summary>
        private class WriterContent : HttpContent
        {
            private readonly Func<Stream, HttpContent, TransportContext, Task> writer;

            public WriterContent(Func<Stream, HttpContent, TransportContext, Task> writer)
            {
                this.writer = writer;
            }

            protected override Task SerializeToStreamAsync(Stream stream, TransportContext context) => writer(stream, this, context);

            protected override bool TryComputeLength(out long length)
            {
                length = 0;
                return false;
            }
        }
    }
}

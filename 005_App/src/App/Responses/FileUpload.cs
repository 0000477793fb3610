using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace App.Responses
{
    using System.Threading;
    using GalsaZa.WebDAV.Client;
    using App.Strings;
    using App.Versioning;

    internal class FileUpload : IDavOperation
    {
        /// <summary>
        /// Returns the server response for the request.
        /// </summary>
        public readonly PlainResponse response;

        /// <summary>
        /// Returns the location of the item reported by the server.
        /// </summary>
        public readonly string path;

        /// <summary>
        /// Creates new instance of this class.
        /// </summary>
        /// <param name="response">Server response for the request.</param>
        /// <param name="path">Item URL.</param>
        public FileUpload(PlainResponse response, string path)
        {
            this.response = response;
            this.path = path;
        }

        /// <summary>
        /// Sends a request that transfers a range of content to the server.
        /// </summary>
        /// <param name="session">WebDAV client session.</param>
        /// <param name="uri">URI to send the request to.</param>
        /// <param name="ifMatch">Entity tag the current entity must match.</param>
        /// <param name="rangeStart">Position of the first byte of the range.</param>
        /// <param name="rangeLength">The number of bytes in the range. Negative value means up to the end of the file.</param>
        /// <param name="fileLength">Total length of the file.</param>
        /// <param name="lockTokens">Lock tokens indexed by their URLs.</param>
        /// <param name="contentCallback">Function that writes the content to the request stream.</param>
        /// <param name="ifHeader">If header value.</param>
        /// <param name="headers">Request headers.</param>
        /// <param name="cancellationToken">Used to cancel the task.</param>
        /// <returns>Returns <see cref="FileUpload"/> class with the <see cref="response"/> and <see cref="path"/> fields set.</returns>
        public static async Task<FileUpload> OpenRangeAsync(
            WebDavSession session, 
            Uri uri, 
            string ifMatch, 
            Int64 rangeStart, 
            Int64 rangeLength, 
            Int64 fileLength,
            LockUriTokenPair[] lockTokens,
            Func<Stream, Task> contentCallback,
            string ifHeader = null,
            System.Collections.Generic.IDictionary<string, string> headers = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // The If header is always passed as a one-element array, which may hold null when no
            // value is given.
            using (DavRequest request = session.CreateRequest(uri, lockTokens, new string[] { ifHeader }))
            {
                // Set streaming callback to WebDAV stream.
                request.SetContentWriter(async (stream, httpContent, transportContext) => await contentCallback(stream));
                request.AddHeaders(headers);

                // Checked before a negative length is replaced, so a negative rangeLength passes
                // this test whenever rangeStart alone stays within fileLength.
                if (rangeStart + rangeLength > fileLength)
                {
                    throw new ArgumentException(DavMessages.GetInvalidRangeMessage());
                }

                //  If the length is not specified then use the rest of the file.
                if (rangeLength < 0)
                {
                    // The range then runs from rangeStart to the end of the file.
                    rangeLength = fileLength - rangeStart;
                }

                // A Content-Range is added only for a partial upload. Example: start 100, length
                // 50, file 1000 gives ranges 100, 149, 1000.
                if (rangeLength - rangeStart < fileLength)
                {
                    // The three values are first byte, last byte (inclusive) and total length, so
                    // the end value is start plus length minus one.
                    request.Ranges = new List<long>() { rangeStart, rangeStart + rangeLength - 1, fileLength };
                }

                request.Method = StringTable.GetString230();
                // The content writer must produce exactly this many bytes.
                request.ContentLength = rangeLength;
                request.IfMatch = ifMatch;

                using (HttpResponseWrapper davResponse = await request.GetResponseAsync(cancellationToken))
                {
                    // The location header may be missing; whatever GetHeader returns in that case
                    // is passed on unchanged as the path.
                    string location = davResponse.GetHeaderValue(StringTable.GetString282());
                    return new FileUpload(new PlainResponse(davResponse), location);
                }
            }
        }
    }
}

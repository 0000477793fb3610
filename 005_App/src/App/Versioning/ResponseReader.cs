using System;
using System.IO;
using System.Threading.Tasks;

using GalsaZa.WebDAV.Client;
using App.Responses;

namespace App.Versioning
{
    /// <summary>
    /// Turns a raw server response into an <see cref="IResponse"/>.
    /// </summary>
    internal static class ResponseReader
    {
        /// <summary>
        /// Reads the response body. Returns a parsed multistatus if the server returned a non-empty multistatus body, otherwise a plain response.
        /// </summary>
        /// <param name="response">Server response.</param>
        /// <param name="targetUri">Request URI.</param>
        public static async Task<IResponse> ParseResponse(HttpResponseWrapper response, Uri targetUri)
        {
            string serverXmlResponse;
            // The whole body is read into a string before deciding, so the stream is consumed even
            // when a plain response is returned.
            using (Stream responseStream = await response.ReadContentStreamAsync())
            using (StreamReader reader = new StreamReader(responseStream, response.ContentEncoding))
            {
                serverXmlResponse = await reader.ReadToEndAsync();
            }

            // A body is parsed only when the status is multistatus and the body is non-empty;
            // anything else, including an empty multistatus, becomes a plain response.
            if (!string.IsNullOrEmpty(serverXmlResponse) && response.Status.Equals(HttpStatus.MultiStatus))
            {
                return await MultiStatusResult.LoadAsync(serverXmlResponse, targetUri);
            }
            // The plain response wraps the same response object whose stream was already read.
            return new PlainResponse(response);
        }
    }
}

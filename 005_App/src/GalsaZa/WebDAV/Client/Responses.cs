using System.Collections.Generic;
using System.IO;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using App.Versioning;

namespace GalsaZa.WebDAV.Client
{
    /// <summary>
    /// Server response: headers and status.
    /// </summary>
    public interface IResponse
    {
        HttpResponseHeaders Headers { get; }

        HttpStatus Status { get; }
    }

    /// <summary>
    /// Server response together with the result read from it.
    /// </summary>
    public interface IWebDavResponse<T> : IResponse
    {
        T WebDavResponse { get; }
    }

    /// <summary>
    /// Response to a GET request; dispose it after reading the stream.
    /// </summary>
    public interface IDownloadResponse : IResponse, System.IDisposable
    {
        Task<Stream> GetResponseStreamAsync();
    }

    /// <summary>
    /// One changed item of a changes report: a <see cref="ResponseEntry"/>, whose status is 404 when the item was deleted.
    /// </summary>
    public interface IChangedItem
    {
    }

    /// <summary>
    /// Items changed since a sync token.
    /// </summary>
    public interface IChanges : IList<IChangedItem>
    {
        string NewSyncToken { get; set; }

        bool MoreResults { get; set; }
    }

    /// <summary>
    /// Parsed multi-status body: its description and response entries. It carries no headers.
    /// </summary>
    public class ResponseBase : IResponse
    {
        public readonly string Description;

        public readonly ICollection<ResponseEntry> Responses;

        internal ResponseBase(string description, ICollection<ResponseEntry> responses)
        {
            Description = description;
            Responses = responses;
        }

        public HttpResponseHeaders Headers => null;

        public HttpStatus Status => HttpStatus.MultiStatus;
    }
}

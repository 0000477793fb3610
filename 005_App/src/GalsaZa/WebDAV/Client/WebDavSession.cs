using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using App.Responses;
using App.Strings;
using App.Versioning;
using GalsaZa.WebDAV.Client.Exceptions;
using GalsaZa.WebDAV.Client.License;
using GalsaZa.WebDAV.Client.Logger;

namespace GalsaZa.WebDAV.Client
{
    /// <summary>
    /// Start of the library: checks the licence, then sends every request over one HttpClient; it
    /// keeps the cookies that the server sets, and its <see cref="CookieHandler"/> sends them back.
    /// </summary>
    public class WebDavSession : IDisposable
    {
        private readonly CookieHandler cookieHandler;
        private readonly HttpClient httpClient;

        /// <summary>
        /// Checks the licence with <see cref="LicenseChecker"/>; throws when it is refused.
        /// </summary>
        public WebDavSession(string license)
        {
            LicenseChecker.CheckLicense(license);
            cookieHandler = new CookieHandler(new HttpClientHandler { UseCookies = false });
            httpClient = new HttpClient(cookieHandler);
        }

        /// <summary>
        /// Encoding of request bodies.
        /// </summary>
        public Encoding ContentEncoding { get; set; } = new UTF8Encoding(false);

        /// <summary>
        /// Rewrites the scheme prefix of hrefs that some IIS 6 servers return over SSL.
        /// </summary>
        public bool IIS6SSLSupport { get; set; }

        /// <summary>
        /// Raised when a request fails, before the exception is thrown.
        /// </summary>
        public event EventHandler<WebDavErrorEventArgs> OnError;

        /// <summary>
        /// Raised for every request sent.
        /// </summary>
        public event EventHandler<WebDavMessageEventArgs> OnLog;

        /// <summary>
        /// Lists an item (depth 0) or a folder (depth 1) with all properties, the named ones, or only the
        /// property names; offset and limit ask the server for one page.
        /// </summary>
        public Task<ResponseBase> GetPropertiesAsync(Uri uri, Depth depth, PropertyName[] properties = null, bool namesOnly = false, long? offset = null, long? limit = null, IDictionary<string, string> headers = null, CancellationToken cancellationToken = default)
        {
            PropertiesResult.PropFindType type = namesOnly ? PropertiesResult.PropFindType.PropName : PropertiesResult.PropFindType.AllProp;
            return RunAsync(async () => (await PropertiesResult.GetProperties(this, uri, type, properties, offset, limit, depth, headers, cancellationToken)).Response);
        }

        /// <summary>
        /// Reads the named (custom) properties of one item.
        /// </summary>
        public Task<ResponseBase> GetNamedPropertiesAsync(Uri uri, PropertyName[] properties, IDictionary<string, string> headers = null, CancellationToken cancellationToken = default)
        {
            return RunAsync(async () => (await NamedPropertiesResult.Fetch(this, uri, properties, headers, cancellationToken)).Result);
        }

        /// <summary>
        /// Searches a folder.
        /// </summary>
        public Task<ResponseBase> SearchAsync(Uri uri, SearchQuery query, IDictionary<string, string> headers = null, CancellationToken cancellationToken = default)
        {
            return RunAsync<ResponseBase>(async () => (await SearchResult.SearchAsync(this, uri, query, headers, cancellationToken)).Multistatus);
        }

        /// <summary>
        /// Uploads a file, or the range of it that starts at rangeStart and is rangeLength bytes long
        /// (negative: up to the end). writeContent must write exactly that many bytes. The result is the
        /// item location that the server reports.
        /// </summary>
        public Task<IWebDavResponse<string>> UploadAsync(Uri uri, Func<Stream, Task> writeContent, long fileLength, long rangeStart = 0, long rangeLength = -1, string ifMatch = null, LockUriTokenPair[] lockTokens = null, IDictionary<string, string> headers = null, CancellationToken cancellationToken = default)
        {
            return RunAsync<IWebDavResponse<string>>(async () =>
            {
                FileUpload upload = await FileUpload.OpenRangeAsync(this, uri, ifMatch, rangeStart, rangeLength, fileLength, lockTokens, writeContent, null, headers, cancellationToken);
                return new ResponseWrapper<string>(upload.response, upload.path);
            });
        }

        /// <summary>
        /// Downloads a file, or rangeLength bytes of it from rangeStart (no length: up to the end).
        /// </summary>
        public Task<IDownloadResponse> DownloadAsync(Uri uri, long? rangeStart = null, long? rangeLength = null, CancellationToken cancellationToken = default)
        {
            return RunAsync<IDownloadResponse>(async () =>
            {
                using (DavRequest request = CreateRequest(uri, null, null))
                {
                    if (rangeStart.HasValue)
                    {
                        request.Headers.Range = new RangeHeaderValue(rangeStart, rangeStart + rangeLength - 1);
                    }
                    return new DownloadResponse(await request.GetResponseAsync(cancellationToken));
                }
            });
        }

        /// <summary>
        /// Lists the items of a folder changed since syncToken (all items when it is null), at most limit
        /// of them; the result holds the token for the next call.
        /// </summary>
        public Task<IChanges> GetChangesAsync(Uri uri, string syncToken, long? limit = null, CancellationToken cancellationToken = default)
        {
            return RunAsync<IChanges>(async () =>
            {
                using (DavRequest request = CreateRequest(uri, null, null))
                {
                    request.SetContentWriter(async (stream, content, context) => await WriteChangesRequestAsync(stream, syncToken, limit));
                    request.Method = HttpMethodNames.Report;
                    request.ContentType = StringTable.GetString252() + ContentEncoding.WebName;
                    using (HttpResponseWrapper response = await request.GetResponseAsync(cancellationToken))
                    {
                        if (!response.Status.IsSuccess())
                        {
                            throw new WebDavHttpException(DavMessages.GetRequestFailedMessage(), uri, null, response.Status, HttpMethodNames.Report, null);
                        }
                        using (Stream stream = await response.ReadContentStreamAsync())
                        using (StreamReader reader = new StreamReader(stream, response.ContentEncoding))
                        {
                            MultiStatusResult result = await MultiStatusResult.LoadAsync(reader, uri, false, IIS6SSLSupport);
                            ChangedItemList changes = new ChangedItemList { NewSyncToken = result.SyncToken, MoreResults = result.HasInsufficientStorage };
                            changes.AddRange(result.Responses);
                            return changes;
                        }
                    }
                }
            });
        }

        private async Task WriteChangesRequestAsync(Stream stream, string syncToken, long? limit)
        {
            using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = ContentEncoding, Async = true }))
            {
                await writer.WriteStartDocumentAsync();
                await writer.WriteStartElementAsync(null, XmlElementNames.SyncCollection, DavProperties.DavNamespace);
                await writer.WriteElementStringAsync(null, XmlElementNames.SyncToken, DavProperties.DavNamespace, syncToken ?? string.Empty);
                await writer.WriteElementStringAsync(null, XmlElementNames.SyncLevel, DavProperties.DavNamespace, "1");
                if (limit.HasValue)
                {
                    await writer.WriteStartElementAsync(null, XmlElementNames.Limit, DavProperties.DavNamespace);
                    await writer.WriteElementStringAsync(null, XmlElementNames.NResults, DavProperties.DavNamespace, limit.Value.ToString());
                    await writer.WriteEndElementAsync();
                }
                await writer.WriteStartElementAsync(null, XmlElementNames.Prop, DavProperties.DavNamespace);
                foreach (PropertyName property in DavProperties.SelectedPropertyNames)
                {
                    await writer.WriteStartElementAsync(null, property.Name, property.NamespaceUri);
                    await writer.WriteEndElementAsync();
                }
                await writer.WriteEndDocumentAsync();
            }
        }

        /// <summary>
        /// Creates a request; lock tokens and the given conditions go into its If header.
        /// </summary>
        internal DavRequest CreateRequest(Uri uri, LockUriTokenPair[] lockTokens, string[] ifHeaders)
        {
            DavRequest request = new DavRequest(this, uri);
            List<string> conditions = new List<string>();
            foreach (LockUriTokenPair pair in lockTokens ?? new LockUriTokenPair[0])
            {
                conditions.Add("<" + pair.Href.AbsoluteUri + "> (<" + pair.LockToken + ">)");
            }
            foreach (string condition in ifHeaders ?? new string[0])
            {
                if (condition != null)
                {
                    conditions.Add(condition);
                }
            }
            if (conditions.Count > 0)
            {
                request.Headers.TryAddWithoutValidation(HttpHeaderNames.IfHeader, string.Join(" ", conditions));
            }
            return request;
        }

        /// <summary>
        /// Sends a request and keeps the cookies that the server sets for the next requests.
        /// </summary>
        internal async Task<HttpResponseWrapper> SendAsync(HttpRequestMessage message, CancellationToken cancellationToken)
        {
            HttpResponseMessage response;
            try
            {
                response = await httpClient.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            }
            catch (HttpRequestException e)
            {
                throw new WebDavException(e.Message, e);
            }
            if (response.Headers.TryGetValues("Set-Cookie", out IEnumerable<string> cookies))
            {
                foreach (string cookie in cookies)
                {
                    cookieHandler.GetCookies().SetCookies(message.RequestUri, cookie);
                }
            }
            OnLog?.Invoke(this, new WebDavMessageEventArgs { Message = message.Method + " " + message.RequestUri + " " + (int)response.StatusCode, LogLevel = LogLevel.Info });
            return new HttpResponseWrapper(response);
        }

        private async Task<T> RunAsync<T>(Func<Task<T>> job)
        {
            try
            {
                return await job();
            }
            catch (WebDavException e)
            {
                OnError?.Invoke(this, new WebDavErrorEventArgs { Exception = e, Result = WebDavErrorEventResult.Fail });
                throw;
            }
        }

        public void Dispose()
        {
            httpClient.Dispose();
        }
    }
}

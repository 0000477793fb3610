using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using App.Strings;
using App.Versioning;
using GalsaZa.WebDAV.Client;
using GalsaZa.WebDAV.Client.Exceptions;
using Xunit;

namespace GalsaZa.Tests.WebDav
{
    [Collection("WebDav")]
    public class WebDavSessionTests
    {
        private static readonly PropertyName Color = new PropertyName("color", "urn:galsaza-test:");
        private readonly WebDavServerFixture server;
        private readonly WebDavSession session = new WebDavSession(null);

        public WebDavSessionTests(WebDavServerFixture server)
        {
            this.server = server;
        }

        private Task SetColorAsync(string path, string color)
        {
            return server.RawAsync("PROPPATCH", path, "<D:propertyupdate xmlns:D=\"DAV:\" xmlns:t=\"urn:galsaza-test:\"><D:set><D:prop><t:color>" + color + "</t:color></D:prop></D:set></D:propertyupdate>");
        }

        private async Task<string> ReadAsync(IDownloadResponse response)
        {
            using (response)
            using (StreamReader reader = new StreamReader(await response.GetResponseStreamAsync()))
                return await reader.ReadToEndAsync();
        }

        private static ItemInfo Found(ResponseEntry entry) => entry.PropStats.Single(p => p.GetStatus() == HttpStatus.OK);

        [Fact]
        public async Task ListsFolderWithItemProperties()
        {
            await server.RawAsync("MKCOL", "list/");
            await server.PutAsync(session, "list/a.txt", "hello");
            await SetColorAsync("list/a.txt", "blue");

            ResponseBase listing = await session.GetPropertiesAsync(new Uri(server.Apache, "list/"), Depth.One);

            Assert.Equal(new[] { "/list/", "/list/a.txt" }, listing.Responses.Select(r => r.Href).OrderBy(h => h));
            ResponseEntry file = listing.Responses.Single(r => r.Href == "/list/a.txt");
            ItemInfo item = Found(file);
            Assert.Equal(new Uri(server.Apache, "list/a.txt"), file.GetLocation());
            Assert.Equal(ItemType.File, item.GetItemType());
            Assert.Equal(5, item.GetContentLength());
            Assert.False(string.IsNullOrEmpty(item.GetEtag()));
            Assert.True(DateTime.Now - item.GetLastModified() < TimeSpan.FromMinutes(5));
            Assert.Equal("blue", item.PropertiesByName[Color].StringValue);
            Assert.Equal(ItemType.Folder, Found(listing.Responses.Single(r => r.Href == "/list/")).GetItemType());
        }

        [Fact]
        public async Task ListsOneItemWithNamedPropertiesOrNamesOnly()
        {
            await server.PutAsync(session, "one.txt", "hello");
            Uri uri = new Uri(server.Apache, "one.txt");
            PropertyName length = new PropertyName("getcontentlength", "DAV:");

            ResponseEntry named = (await session.GetPropertiesAsync(uri, Depth.Zero, new[] { length })).Responses.Single();
            ResponseEntry names = (await session.GetPropertiesAsync(uri, Depth.Zero, namesOnly: true)).Responses.Single();

            Assert.Equal(5, Found(named).GetContentLength());
            Assert.Empty(Found(named).GetProperties());
            Assert.Equal(string.Empty, Found(names).PropertiesByName[length].StringValue);
            Assert.Contains(new PropertyName("getetag", "DAV:"), Found(names).PropertiesByName.Keys);
        }

        [Fact]
        public async Task ReadsNamedCustomProperties()
        {
            await server.PutAsync(session, "custom.txt", "x");
            await SetColorAsync("custom.txt", "green");

            ResponseBase result = await session.GetNamedPropertiesAsync(new Uri(server.StandIn, "custom.txt"), new[] { Color });

            Assert.Equal("green", Found(result.Responses.Single()).PropertiesByName[Color].StringValue);
        }

        [Fact]
        public async Task NamedPropertiesOfMissingItemRaiseErrorAndThrow()
        {
            List<WebDavException> errors = new List<WebDavException>();
            session.OnError += (sender, e) => errors.Add(e.Exception);

            WebDavHttpException error = await Assert.ThrowsAsync<WebDavHttpException>(() => session.GetNamedPropertiesAsync(new Uri(server.StandIn, "missing.txt"), new[] { Color }));

            Assert.Equal(404, error.Status.Code);
            Assert.Same(error, errors.Single());
        }

        [Fact]
        public async Task SearchesByNameOrContent()
        {
            await server.RawAsync("MKCOL", "search/");
            await server.PutAsync(session, "search/report.txt", "quarterly numbers");
            await server.PutAsync(session, "search/notes.md", "numbers and more");
            await server.PutAsync(session, "search/other.md", "nothing");
            Uri folder = new Uri(server.StandIn, "search/");
            PropertyName displayName = new PropertyName("displayname", "DAV:");

            ResponseBase byName = await session.SearchAsync(folder, new SearchQuery { EnableLike = true, LikeProperties = { displayName }, Phrase = "%.TXT" });
            ResponseBase byContent = await session.SearchAsync(folder, new SearchQuery { EnableContains = true, Phrase = "NUMBERS" });
            ResponseBase either = await session.SearchAsync(folder, new SearchQuery { EnableLike = true, EnableContains = true, LikeProperties = { displayName }, Phrase = "other.md" });

            Assert.Equal(new[] { "/search/report.txt" }, byName.Responses.Select(r => r.Href));
            Assert.Equal(new[] { "/search/notes.md", "/search/report.txt" }, byContent.Responses.Select(r => r.Href).OrderBy(h => h));
            Assert.Equal(new[] { "/search/other.md" }, either.Responses.Select(r => r.Href));
            Assert.Equal("17", Found(byName.Responses.Single()).PropertiesByName[new PropertyName("getcontentlength", "DAV:")].StringValue);
        }

        [Fact]
        public async Task UploadsWholeFileAndRanges()
        {
            await server.PutAsync(session, "up.txt", "hello world");
            Uri uri = new Uri(server.Apache, "up.txt");

            IWebDavResponse<string> middle = await session.UploadAsync(uri, s => s.WriteAsync(new byte[] { (byte)'W' }, 0, 1), 11, 6, 1);
            IWebDavResponse<string> toEnd = await session.UploadAsync(uri, s => s.WriteAsync("EARTH"u8.ToArray(), 0, 5), 11, 6);

            Assert.True(middle.Status.IsSuccess() && toEnd.Status.IsSuccess());
            Assert.Equal("hello EARTH", await ReadAsync(await session.DownloadAsync(uri)));
            await Assert.ThrowsAsync<ArgumentException>(() => session.UploadAsync(uri, s => Task.CompletedTask, 11, 6, 6));
        }

        [Fact]
        public async Task UploadChecksETagAndLockToken()
        {
            await server.PutAsync(session, "locked.txt", "hello");
            await Task.Delay(1100); // apache2 gives a file changed within the last second a weak ETag, which If-Match never matches
            Uri uri = new Uri(server.Apache, "locked.txt");
            string etag = Found((await session.GetPropertiesAsync(uri, Depth.Zero)).Responses.Single()).GetEtag();
            Func<Stream, Task> write = s => s.WriteAsync("HELLO"u8.ToArray(), 0, 5);

            IWebDavResponse<string> staleETag = await session.UploadAsync(uri, write, 5, ifMatch: "\"stale\"");
            HttpResponseMessage locked = await server.RawAsync("LOCK", "locked.txt", "<D:lockinfo xmlns:D=\"DAV:\"><D:lockscope><D:exclusive/></D:lockscope><D:locktype><D:write/></D:locktype></D:lockinfo>");
            string token = locked.Headers.GetValues("Lock-Token").Single().Trim('<', '>');
            IWebDavResponse<string> noToken = await session.UploadAsync(uri, write, 5, ifMatch: etag);
            IWebDavResponse<string> withToken = await session.UploadAsync(uri, write, 5, ifMatch: etag, lockTokens: new[] { new LockUriTokenPair(uri, token) });

            Assert.Equal(412, staleETag.Status.Code);
            Assert.Equal(423, noToken.Status.Code);
            Assert.True(withToken.Status.IsSuccess(), withToken.Status.ToString());
            Assert.Equal("HELLO", await ReadAsync(await session.DownloadAsync(uri)));
        }

        [Fact]
        public async Task DownloadsWholeFileAndRange()
        {
            await server.PutAsync(session, "down.txt", "hello world");
            Uri uri = new Uri(server.Apache, "down.txt");

            IDownloadResponse range = await session.DownloadAsync(uri, 6, 3);

            Assert.Equal("hello world", await ReadAsync(await session.DownloadAsync(uri)));
            Assert.Equal(206, range.Status.Code);
            Assert.Equal("wor", await ReadAsync(range));
        }

        [Fact]
        public async Task ListsChangesSinceSyncToken()
        {
            await server.RawAsync("MKCOL", "sync/");
            await server.PutAsync(session, "sync/a.txt", "a");
            Uri folder = new Uri(server.StandIn, "sync/");

            IChanges all = await session.GetChangesAsync(folder, null);
            await server.PutAsync(session, "sync/b.txt", "b");
            await server.PutAsync(session, "sync/c.txt", "c");
            await server.RawAsync("DELETE", "sync/a.txt");
            IChanges first = await session.GetChangesAsync(folder, all.NewSyncToken, 2);
            IChanges rest = await session.GetChangesAsync(folder, first.NewSyncToken, 2);

            Assert.Equal(new[] { "/sync/a.txt" }, all.Cast<ResponseEntry>().Select(e => e.Href));
            Assert.True(first.MoreResults);
            Assert.Equal(new[] { "/sync/a.txt", "/sync/b.txt" }, first.Cast<ResponseEntry>().Select(e => e.Href));
            Assert.Equal(404, first.Cast<ResponseEntry>().First().Status.Code);
            Assert.False(rest.MoreResults);
            Assert.Equal(new[] { "/sync/c.txt" }, rest.Cast<ResponseEntry>().Select(e => e.Href));
            await Assert.ThrowsAsync<WebDavHttpException>(() => session.GetChangesAsync(folder, "urn:unknown"));
        }

        [Fact]
        public async Task SendsServerCookiesBackByPathUnlessRequestHasItsOwn()
        {
            await server.PutAsync(session, "cookie.txt", "x");
            await server.RawAsync("MKCOL", "p/");
            await server.PutAsync(session, "p/cookie.txt", "x");
            Uri uri = new Uri(server.Apache, "cookie.txt");

            IDownloadResponse next = await session.DownloadAsync(uri);
            IDownloadResponse scoped = await session.DownloadAsync(new Uri(server.Apache, "p/cookie.txt"));
            IWebDavResponse<string> own = await session.UploadAsync(uri, s => s.WriteAsync(new byte[] { 1 }, 0, 1), 1, headers: new Dictionary<string, string> { ["Cookie"] = "mine=1" });

            Assert.Equal("galsaza-webdav=session", next.Headers.GetValues("X-Sent-Cookie").Single());
            Assert.Equal("drvp=1; galsaza-webdav=session", scoped.Headers.GetValues("X-Sent-Cookie").Single());
            Assert.Equal("mine=1", own.Headers.GetValues("X-Sent-Cookie").Single());
            Assert.False((await new WebDavSession(null).DownloadAsync(uri)).Headers.Contains("X-Sent-Cookie"));
        }

        [Fact]
        public async Task ReadsReplyInItsCharset()
        {
            int port = WebDavServerFixture.FreePort();
            using HttpListener listener = new HttpListener { Prefixes = { $"http://127.0.0.1:{port}/" } };
            listener.Start();
            _ = Task.Run(async () =>
            {
                HttpListenerContext context = await listener.GetContextAsync();
                await context.Request.InputStream.CopyToAsync(Stream.Null);
                context.Response.StatusCode = 207;
                context.Response.ContentType = "application/xml; charset=iso-8859-1";
                context.Response.Close(Encoding.Latin1.GetBytes("<D:multistatus xmlns:D=\"DAV:\"><D:response><D:href>/cafe</D:href><D:propstat><D:prop><D:displayname>Café Müller</D:displayname></D:prop><D:status>HTTP/1.1 200 OK</D:status></D:propstat></D:response></D:multistatus>"), false);
            });

            ResponseBase result = await session.GetPropertiesAsync(new Uri($"http://127.0.0.1:{port}/cafe"), Depth.Zero);

            Assert.Equal("Café Müller", Found(result.Responses.Single()).GetDisplayName());
        }
    }

    public class WebDavLicenseTests
    {
        private static string License(string product, string signature)
        {
            return "<l><" + StringTable.GetString152() + "><" + StringTable.GetString153() + ">" + product + "</" + StringTable.GetString153() + "><"
                + StringTable.GetString154() + ">none</" + StringTable.GetString154() + "><" + StringTable.GetString155() + ">e</" + StringTable.GetString155() + "></"
                + StringTable.GetString152() + "><" + StringTable.GetString2() + ">" + signature + "</" + StringTable.GetString2() + "></l>";
        }

        [Theory]
        [InlineData("not a licence", nameof(DavMessages.LicenseParseFailed))]
        [InlineData("<l/>", nameof(DavMessages.LicenseParseFailed))]
        [InlineData("other product", nameof(DavMessages.ProductNotLicensed))]
        [InlineData("this product", nameof(DavMessages.InvalidLicenseSignature))]
        public void SessionRefusesInvalidLicense(string kind, string message)
        {
            string license = kind == "other product" ? License("other", "AAAA") : kind == "this product" ? License(StringTable.GetString147(), "AAAA") : kind;

            InvalidLicenseException error = Assert.Throws<InvalidLicenseException>(() => new WebDavSession(license));

            Assert.Equal(message, error.Message);
        }
    }
}

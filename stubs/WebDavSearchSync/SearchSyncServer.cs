// Stands in for the parts of a WebDAV server that Debian's apache2 mod_dav lacks: SEARCH (DASL
// basicsearch with like and contains, RFC 5323), REPORT sync-collection (RFC 6578), and the client's
// named-properties request (a method apache2 answers with 501), which it hands on to apache2 as a
// PROPFIND of the same properties. It answers over the same folder that apache2 serves, on
// 127.0.0.1 only; a REPORT it cannot answer (such as an unknown sync token) gets 403, any other
// request 405.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace GalsaZa.Stubs.WebDavSearchSync
{
    public sealed class SearchSyncServer : IDisposable
    {
        private static readonly XNamespace D = "DAV:";
        private const string TokenPrefix = "urn:galsaza-sync:";
        private readonly HttpListener listener = new HttpListener();
        private readonly string root;
        private readonly Uri apache;
        private readonly HttpClient http = new HttpClient();
        // Each sync token names the state (href -> etag) that its client has seen.
        private readonly List<Dictionary<string, string>> states = new List<Dictionary<string, string>>();

        public SearchSyncServer(string root, int port, Uri apache)
        {
            this.root = root;
            this.apache = apache;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(ServeAsync);
        }

        public void Dispose()
        {
            listener.Close();
            http.Dispose();
        }

        private async Task ServeAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); } catch (Exception) { return; }
                try { Answer(context); }
                catch (Exception) { context.Response.StatusCode = 500; }
                context.Response.Close();
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string folder = Path.Combine(root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/'));
            XDocument body = XDocument.Load(context.Request.InputStream);
            XElement multistatus;
            if (context.Request.HttpMethod == "SEARCH")
                multistatus = Search(body, folder);
            else if (context.Request.HttpMethod == "REPORT" && body.Root.Name == D + "sync-collection")
                multistatus = Sync(body, folder);
            else if (body.Root.Element(D + "prop") != null)
            {
                HandOn(context, body.Root.Element(D + "prop"));
                return;
            }
            else
                multistatus = null;
            if (multistatus == null)
            {
                context.Response.StatusCode = context.Request.HttpMethod == "REPORT" ? 403 : 405;
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(new XDocument(multistatus).ToString());
            context.Response.StatusCode = 207;
            context.Response.ContentType = "application/xml; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private void HandOn(HttpListenerContext context, XElement prop)
        {
            HttpRequestMessage propfind = new HttpRequestMessage(new HttpMethod("PROPFIND"), new Uri(apache, context.Request.Url.PathAndQuery));
            propfind.Headers.Add("Depth", "0");
            propfind.Content = new StringContent(new XDocument(new XElement(D + "propfind", prop)).ToString(), Encoding.UTF8, "application/xml");
            HttpResponseMessage answer = http.Send(propfind);
            context.Response.StatusCode = (int)answer.StatusCode;
            context.Response.ContentType = answer.Content.Headers.ContentType?.ToString();
            answer.Content.ReadAsStream().CopyTo(context.Response.OutputStream);
        }

        private XElement Search(XDocument body, string folder)
        {
            IEnumerable<XElement> where = body.Root.Elements(D + "basicsearch").Elements(D + "where");
            XElement like = where.Descendants(D + "like").FirstOrDefault();
            XElement contains = where.Descendants(D + "contains").FirstOrDefault();
            bool any = where.Descendants(D + "or").Any();
            Regex pattern = like == null ? null : new Regex("^" + Regex.Escape(like.Element(D + "literal").Value).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase);
            XElement result = new XElement(D + "multistatus");
            foreach (string file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories).Where(f => !f.Contains(".DAV")))
            {
                bool likeMatch = like != null && like.Element(D + "prop").Elements().Any(p => p.Name == D + "displayname" && pattern.IsMatch(Path.GetFileName(file)));
                bool containsMatch = contains != null && File.ReadAllText(file).IndexOf(contains.Value, StringComparison.OrdinalIgnoreCase) >= 0;
                if (any ? likeMatch || containsMatch : (like == null || likeMatch) && (contains == null || containsMatch))
                    result.Add(Found(file));
            }
            return result;
        }

        private XElement Sync(XDocument body, string folder)
        {
            string token = (string)body.Root.Element(D + "sync-token") ?? string.Empty;
            int index = 0;
            if (token.Length > 0 && (!token.StartsWith(TokenPrefix) || !int.TryParse(token.Substring(TokenPrefix.Length), out index) || index >= states.Count))
                return null;
            Dictionary<string, string> seen = token.Length > 0 ? states[index] : new Dictionary<string, string>();
            SearchOption depth = (string)body.Root.Element(D + "sync-level") == "1" ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories;
            Dictionary<string, string> now = Directory.EnumerateFileSystemEntries(folder, "*", depth).Where(f => !f.Contains(".DAV")).ToDictionary(Href, ETag);
            List<string> changed = now.Keys.Where(h => !seen.TryGetValue(h, out string e) || e != now[h])
                .Concat(seen.Keys.Where(h => !now.ContainsKey(h))).OrderBy(h => h, StringComparer.Ordinal).ToList();
            string limit = (string)body.Root.Element(D + "limit")?.Element(D + "nresults");
            bool truncated = limit != null && changed.Count > int.Parse(limit);
            if (truncated)
                changed = changed.Take(int.Parse(limit)).ToList();

            Dictionary<string, string> next = new Dictionary<string, string>(seen);
            XElement result = new XElement(D + "multistatus");
            foreach (string href in changed)
            {
                if (now.ContainsKey(href))
                {
                    next[href] = now[href];
                    result.Add(Found(Path.Combine(root, Uri.UnescapeDataString(href).Trim('/'))));
                }
                else
                {
                    next.Remove(href);
                    result.Add(new XElement(D + "response", new XElement(D + "href", href), new XElement(D + "status", "HTTP/1.1 404 Not Found")));
                }
            }
            if (truncated)
                result.Add(new XElement(D + "response", new XElement(D + "href", Href(folder)), new XElement(D + "status", "HTTP/1.1 507 Insufficient Storage")));
            states.Add(next);
            result.Add(new XElement(D + "sync-token", TokenPrefix + (states.Count - 1)));
            return result;
        }

        private XElement Found(string path)
        {
            bool isFolder = Directory.Exists(path);
            FileSystemInfo info = isFolder ? new DirectoryInfo(path) : new FileInfo(path);
            XElement prop = new XElement(D + "prop",
                new XElement(D + "displayname", info.Name),
                new XElement(D + "resourcetype", isFolder ? new XElement(D + "collection") : null),
                new XElement(D + "getlastmodified", info.LastWriteTimeUtc.ToString("R")),
                new XElement(D + "getetag", ETag(path)));
            if (!isFolder)
                prop.Add(new XElement(D + "getcontentlength", ((FileInfo)info).Length));
            return new XElement(D + "response", new XElement(D + "href", Href(path)),
                new XElement(D + "propstat", prop, new XElement(D + "status", "HTTP/1.1 200 OK")));
        }

        private string Href(string path)
        {
            string relative = path == root ? string.Empty : Path.GetRelativePath(root, path).Replace('\\', '/');
            string href = "/" + string.Join("/", relative.Split('/').Select(Uri.EscapeDataString));
            return Directory.Exists(path) && !href.EndsWith("/") ? href + "/" : href;
        }

        private static string ETag(string path)
        {
            FileSystemInfo info = Directory.Exists(path) ? new DirectoryInfo(path) : new FileInfo(path);
            return "\"" + info.LastWriteTimeUtc.Ticks.ToString("x") + "-" + (info is FileInfo file ? file.Length : 0) + "\"";
        }
    }
}

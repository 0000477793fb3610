using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using GalsaZa.Stubs.WebDavSearchSync;
using GalsaZa.WebDAV.Client;
using Xunit;

namespace GalsaZa.Tests.WebDav
{
    /// <summary>
    /// Starts apache2 with mod_dav (stubs/WebDavServer/start.sh) and the SEARCH/sync stand-in over its folder.
    /// </summary>
    public sealed class WebDavServerFixture : IDisposable
    {
        public readonly Uri Apache;
        public readonly Uri StandIn;
        private readonly string run;
        private readonly SearchSyncServer standIn;
        private readonly HttpClient raw = new HttpClient();

        public WebDavServerFixture()
        {
            string repo = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(repo, "GalsaZa.sln")))
                repo = Path.GetDirectoryName(repo);
            int port = FreePort(), standInPort = FreePort();
            Process start = Process.Start(new ProcessStartInfo("bash", $"{repo}/stubs/WebDavServer/start.sh {port}") { RedirectStandardOutput = true });
            run = start.StandardOutput.ReadToEnd().Trim();
            start.WaitForExit();
            Assert.True(start.ExitCode == 0, "apache2 did not start");
            Apache = new Uri($"http://127.0.0.1:{port}/");
            standIn = new SearchSyncServer(Path.Combine(run, "root"), standInPort, Apache);
            StandIn = new Uri($"http://127.0.0.1:{standInPort}/");
        }

        internal static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Sends a request that the client has no sender for (MKCOL, PROPPATCH, LOCK, DELETE) straight to apache2.
        /// </summary>
        public async Task<HttpResponseMessage> RawAsync(string method, string path, string body = null)
        {
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), new Uri(Apache, path));
            if (body != null)
                request.Content = new StringContent(body, Encoding.UTF8, "application/xml");
            HttpResponseMessage response = await raw.SendAsync(request);
            Assert.True(response.IsSuccessStatusCode, method + " " + path + ": " + response.StatusCode);
            return response;
        }

        public async Task PutAsync(WebDavSession session, string path, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            IWebDavResponse<string> response = await session.UploadAsync(new Uri(Apache, path), s => s.WriteAsync(bytes, 0, bytes.Length), bytes.Length);
            Assert.True(response.Status.IsSuccess(), response.Status.ToString());
        }

        public void Dispose()
        {
            standIn.Dispose();
            string pid = File.ReadAllText(Path.Combine(run, "apache2.pid")).Trim();
            Process.Start("kill", pid).WaitForExit();
        }
    }

    [CollectionDefinition("WebDav")]
    public class WebDavCollection : ICollectionFixture<WebDavServerFixture>
    {
    }
}

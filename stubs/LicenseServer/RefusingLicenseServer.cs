// Stand-in for the licence server and the domain-check server that the core's LicenseValidator
// (001_GalsaZaFileSystem/src/License) posts to. It always refuses: every request gets 403 with a
// body, built from the validator's own key and separator strings, that reads "not valid" and
// "failed". It binds to 127.0.0.1 on the given port, or on a free one; the GALSAZA_LICENSE_SERVER
// setting points the validator at it. The tests use it, and Program.cs runs it on its own.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using GalsaZa.FileSystem.License;

namespace GalsaZa.Stubs.LicenseServer
{
    public sealed class RefusingLicenseServer : IDisposable
    {
        public const string RefusalMessage = "Refused by the licence server stand-in";

        private readonly HttpListener listener = new HttpListener();

        public string Url { get; }

        public RefusingLicenseServer(int port = 0)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(ServeAsync);
        }

        private async Task ServeAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }

                string separator = Strings.EntrySeparator(), equals = Strings.KeyValueSeparator();
                string body = "{" + Strings.ValidKey() + equals + "false" + separator + Strings.FailedKey() + equals + "true"
                    + separator + Strings.MessageKey() + equals + RefusalMessage + separator + Strings.ErrorCodeKey() + equals + "0"
                    + separator + Strings.DomainResultKey() + equals + "false" + "}";
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose() => listener.Close();
    }
}

using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using GalsaZa.WebDAV.Client;

namespace App.Versioning
{
    /// <summary>
    /// Adds stored cookies to outgoing requests.
    /// </summary>
    internal class CookieHandler : DelegatingHandler
    {
        /// <summary>
        /// One container per handler, shared by every request sent through it.
        /// </summary>
        private CookieContainer cookies;

        /// <summary>
        /// Gets the cookie container.
        /// </summary>
        public CookieContainer GetCookies()
        {
            return cookies;
        }

        /// <summary>
        /// Intializes a new instance of the <see cref="CookieHandler"/> class.
        /// </summary>
        /// <param name="innerHandler">An inner handler which is responsible for processing the HTTP response messages.</param>
        public CookieHandler(HttpMessageHandler innerHandler) : base(innerHandler)
        {
            cookies = new CookieContainer();
        }

        /// <summary>
        /// Sends an HTTP request to the inner handler to send to the server.
        /// </summary>
        /// <param name="request">The HTTP request message to send to the server.</param>
        /// <param name="cancellationToken">A cancellation token to cancel operation.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
         
            // Cookies are added only when the container is non-empty and the request carries no
            // Cookie header of its own.
            if (GetCookies().Count > 0 && !request.Headers.Contains(Constants.Cookie))
            {
                // The lookup uses the whole request URI, so cookies scoped to a path match only
                // requests under that path.
                request.Headers.Add(Constants.Cookie, GetCookies().GetCookieHeader(request.RequestUri));
            }

            return base.SendAsync(request, cancellationToken);
        }
    }
}

using System.Net.Http.Headers;
using GalsaZa.WebDAV.Client;

namespace App.Responses
{

	/// <summary>
	/// Implements <see cref="IWebDavResponse{T}"/> interface. Holds the result and base response instance.
	/// </summary>
	/// <typeparam name="T">Response type.</typeparam>
	internal class ResponseWrapper<T> : IWebDavResponse<T>
	{
		private IResponse response;

		private T result;

		/// <summary>
		/// Headers and Status are read through from the base response on each access, not copied
		/// when constructed.
		/// </summary>
		public HttpResponseHeaders Headers => this.response.Headers;

		public HttpStatus Status => this.response.Status;

		/// <summary>
		/// Explicit implementation, so the result is reachable only through an
		/// IWebDavResponse&lt;T&gt; reference.
		/// </summary>
		T IWebDavResponse<T>.WebDavResponse
			=> this.result;

		/// <summary>
		/// Constructs a response.
		/// </summary>
		/// <param name="response">Base response.</param>
		/// <param name="result">Result instance.</param>
		public ResponseWrapper(IResponse response, T result)
		{
			this.response = response;
			this.result = result;
		}

		/// <summary>
		/// Constructs a response from another response.
		/// </summary>
		/// <param name="response">Another response whose base response is taken.</param>
		/// <param name="result">Result instance.</param>
		public ResponseWrapper(ResponseWrapper<T> response, T result)
		{
			// A null source leaves the base response null, so Headers and Status then throw when
			// read; only the result is kept.
			this.response = response != null ? response.response : null;
			this.result = result;
		}
	}
}

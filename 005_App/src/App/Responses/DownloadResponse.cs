using System.IO;
using System.Threading.Tasks;
using App.Versioning;
using GalsaZa.WebDAV.Client;

namespace App.Responses
{
	/// <summary>
	/// Represents a response to a file download request. Implements <see cref="IDownloadResponse"/> interface.
	/// </summary>
	internal class DownloadResponse : IDownloadResponse
	{
		private HttpResponseWrapper response;

		/// <summary>
		/// Headers come from the server response on every read.
		/// </summary>
		public System.Net.Http.Headers.HttpResponseHeaders Headers => this.response.GetResponseHeaders();

		/// <summary>
		/// Gets response status.
		/// </summary>
		public GalsaZa.WebDAV.Client.HttpStatus Status => this.response.Status;

		public DownloadResponse(HttpResponseWrapper response)
		{
			this.response = response;
		}

		/// <summary>
		/// Releases all resource used by this object.
		/// </summary>
		public void Dispose()
		{
			// Disposing the server response is what frees the connection; read the stream before
			// calling this.
			this.response.Dispose();
		}

		/// <summary>
		/// Gets the stream linked to response.
		/// </summary>
		/// <returns>Stream linked to the response.</returns>
		public Task<Stream> GetResponseStreamAsync()
		{
			// Each call asks the server response for the stream again; this wrapper caches
			// nothing.
			return this.response.ReadContentStreamAsync();
		}
	}
}

/*
 * Wraps an HttpResponseWrapper as an IResponse: Status and Headers are read from the wrapper on
 * every access, while Description is copied from the status once, during construction.
 */
namespace App.Responses
{
  using App.Versioning;
  using GalsaZa.WebDAV.Client;
  using System.Net.Http.Headers;

  internal class PlainResponse : IResponse
  {
    public readonly string Description;
    private HttpResponseWrapper response;

    public PlainResponse(HttpResponseWrapper response)
    {
      this.response = response;
      this.Description = this.Status.Description;
    }

    public HttpResponseHeaders Headers
    {
      get
      {
        return this.response.GetResponseHeaders();
      }
    }

    public HttpStatus Status
    {
      get
      {
        return this.response.Status;
      }
    }
  }
}

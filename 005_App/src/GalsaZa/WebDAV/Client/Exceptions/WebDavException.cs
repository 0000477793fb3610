using System;

namespace GalsaZa.WebDAV.Client.Exceptions
{
    /// <summary>
    /// A WebDAV request failed.
    /// </summary>
    public class WebDavException : Exception
    {
        public WebDavException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The server answered a request with a status that is not a success.
    /// </summary>
    public class WebDavHttpException : WebDavException
    {
        public Uri Uri { get; }

        public ResponseBase Multistatus { get; }

        public HttpStatus Status { get; }

        public string Method { get; }

        public WebDavHttpException(string message, Uri uri, ResponseBase multistatus, HttpStatus status, string method, Exception innerException)
            : base(message, innerException)
        {
            Uri = uri;
            Multistatus = multistatus;
            Status = status;
            Method = method;
        }
    }

    /// <summary>
    /// The licence was refused.
    /// </summary>
    public class InvalidLicenseException : WebDavException
    {
        public InvalidLicenseException(string message) : base(message)
        {
        }
    }
}

using System;

namespace GalsaZa.WebDAV.Client
{
    /// <summary>
    /// HTTP status code with its reason phrase. Two statuses are equal when their codes are equal.
    /// </summary>
    public struct HttpStatus : IEquatable<HttpStatus>
    {
        public static readonly HttpStatus OK = new HttpStatus(200, "OK");
        public static readonly HttpStatus MultiStatus = new HttpStatus(207, "Multi-Status");
        public static readonly HttpStatus InsufficientStorage = new HttpStatus(507, "Insufficient Storage");

        /// <summary>
        /// Status code, such as 404.
        /// </summary>
        public int Code { get; }

        /// <summary>
        /// Reason phrase, such as "Not Found".
        /// </summary>
        public string Description { get; }

        public HttpStatus(int code, string description)
        {
            Code = code;
            Description = description;
        }

        /// <summary>
        /// Parses a status line such as "HTTP/1.1 404 Not Found".
        /// </summary>
        public static HttpStatus Parse(string statusLine)
        {
            string[] parts = statusLine.Trim().Split(new[] { ' ' }, 3);
            return new HttpStatus(int.Parse(parts[1]), parts.Length > 2 ? parts[2] : string.Empty);
        }

        /// <summary>
        /// True for 2xx codes.
        /// </summary>
        public bool IsSuccess() => Code >= 200 && Code < 300;

        public bool Equals(HttpStatus other) => Code == other.Code;

        public override bool Equals(object obj) => obj is HttpStatus other && Equals(other);

        public override int GetHashCode() => Code;

        public static bool operator ==(HttpStatus left, HttpStatus right) => left.Equals(right);

        public static bool operator !=(HttpStatus left, HttpStatus right) => !left.Equals(right);

        public override string ToString() => Code + " " + Description;
    }
}

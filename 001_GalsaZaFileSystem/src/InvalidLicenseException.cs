using System;
using System.Diagnostics.CodeAnalysis;


namespace GalsaZa.FileSystem
{
    /// <summary>
    /// An exception that is thrown when the license specified in the IEngine.License is invalid.
    /// </summary>
    public class InvalidLicenseException : Exception
    {
        /// <summary>
        /// Creates a new instance of <see cref="InvalidLicenseException"/> class.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        /// <param name="inner">The exception that is the cause of the current exception.</param>
        internal InvalidLicenseException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Without a message, Exception supplies its own default text. Every constructor here is
        /// internal, so other assemblies can catch this exception but cannot create or derive from
        /// it.
        /// </summary>
        internal InvalidLicenseException()
            : base()
        {
        }


        /// <summary>
        /// Creates a new instance of <see cref="InvalidLicenseException"/> class.
        /// </summary>
        /// <param name="message">Exception description.</param>
        internal InvalidLicenseException(string message)
            : base(message)
        {
        }

    }
}

using System;
using System.Diagnostics.CodeAnalysis;


namespace GalsaZa.FileSystem
{
    /// <summary>
    /// An exception that is thrown when the license specified in the IEngine.Domain.License is invalid.
    /// </summary>
    public class InvalidDomainLicenseException : InvalidLicenseException
    {
        /// <summary>
        /// Creates a new instance of <see cref="InvalidDomainLicenseException"/> class.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        /// <param name="inner">The exception that is the cause of the current exception.</param>
        internal InvalidDomainLicenseException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Leaves MaxAllowedDevicesPerDomain at 0, as the (message, inner) constructor does. A
        /// handler cannot tell such an instance from one that reported a limit of 0.
        /// </summary>
        internal InvalidDomainLicenseException()
            : base()
        {
        }


        /// <summary>
        ///  An exception that is thrown when the number of devices exceeds the limit set by IEngine.Domain.License.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        /// <param name="maxAllowedDevicesPerDomain">The maximum number of devices that you can use under this license.</param>
        internal InvalidDomainLicenseException(string message, int maxAllowedDevicesPerDomain)
             : base(message)
        {
            // Only this constructor sets the limit. The value is stored as given, with no range
            // check. The public setter lets it change after the exception is thrown.
            MaxAllowedDevicesPerDomain = maxAllowedDevicesPerDomain;
        }

        /// <summary>
        /// The maximum number of devices that you can use under this license.
        /// </summary>
        public int MaxAllowedDevicesPerDomain { get; set; }
    }
}

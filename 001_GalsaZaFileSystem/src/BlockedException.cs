using System;
using System.IO;
using System.Resources;

namespace GalsaZa.FileSystem
{
    /// <summary>
    /// The exception that is thrown when a requested item is blocked. 
    /// </summary>
    public class BlockedException : IOException
    {
        /// <summary>
        /// Initializes a new instance of this class with a specified error message.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public BlockedException(string message)
          : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of this class with a specified error message and a reference to the inner exception that is the cause of this exception. 
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>     
        public BlockedException(string message, Exception innerException) : 
            base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of this class with a specified error message.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="hresult">The HRESULT value as defined by the corresponding platform.</param>
        public BlockedException(string message, int hresult)
          : base(message, hresult)
        {
        }
    }
}

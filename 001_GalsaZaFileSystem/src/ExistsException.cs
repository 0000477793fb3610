using System;
using System.IO;

namespace GalsaZa.FileSystem
{
    /// <summary>
    /// The exception that is thrown when remote storage item cannot be created since an item with the same name already exists in user file system. 
    /// </summary>
    public class ExistsException : IOException
    {
        /// <summary>
        /// Initializes a new instance of this class, specifying a message that describes the error.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public ExistsException(string message)
          : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the class with a specified error message and a reference to the inner exception that is the cause of this exception. 
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public ExistsException(string message, Exception innerException) : 
            base(message, innerException)
        {
        }


        /// <summary>
        /// Initializes a new instance of this class, specifying a message that describes the error and a value.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="hresult">The HRESULT value as defined by the corresponding platform.</param>
        public ExistsException(string message, int hresult)
          : base(message, hresult)
        {
        }
    }
}

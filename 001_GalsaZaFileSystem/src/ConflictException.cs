using System;
using System.IO;

namespace GalsaZa.FileSystem
{
    /// <summary>
    /// The exception that is thrown when a remote storage item cannot be created since an item with the same name already exists on remote storage. 
    /// </summary>
    public class ConflictException : IOException
    {
        /// <summary>
        /// Defines which item is changed, the one in user file system or in remote storage.
        /// </summary>
        public Modified ModifiedSide;

        /// <summary>
        /// Initializes a new instance of this class with a specified error message.
        /// </summary>
        /// <param name="modified">Specified which is item internal or external is modified side.</param>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public ConflictException(Modified modified, string message)
          : base(message)
        {
            // ModifiedSide is a public field, so handlers can still change it after construction.
            // Every constructor sets it from the argument.
            this.ModifiedSide = modified;
        }

        /// <summary>
        /// Initializes a new instance of this class with a specified error message and a reference to the inner exception that is the cause of this exception. 
        /// </summary>
        /// <param name="modified">Specified which is item internal or external is modified side.</param>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public ConflictException(Modified modified, string message, Exception innerException)
          : base(message, innerException)
        {
            this.ModifiedSide = modified;
        }

        /// <summary>
        /// Initializes a new instance of this class with a specified error message.
        /// </summary>
        /// <param name="modified">Specified which is item internal or external is modified side.</param>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="hresult">The HRESULT value as defined by the corresponding platform.</param>
        public ConflictException(Modified modified, string message, int hresult)
          : base(message, hresult)
        {
            // This overload also sets the base HResult, so catch filters can test the platform
            // code as well as ModifiedSide.
            this.ModifiedSide = modified;
        }

    }
}

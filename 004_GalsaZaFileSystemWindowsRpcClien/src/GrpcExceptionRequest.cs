using System;

namespace GalsaZa.FileSystem.Windows.Rpc.Client
{
    /// <summary>
    /// Represents GRPC request containing exception details. 
    /// </summary>
    internal class GrpcExceptionRequest
    {        
        /// <summary>
        /// Gets exception message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets exception stack trace.
        /// </summary>
        public string StackTrace { get; set; }

        /// <summary>
        /// Initializes new instance of the message.
        /// </summary>
        /// <param name="ex">Exception.</param>
        public GrpcExceptionRequest(Exception ex)
        {                        
            // A null exception throws here. StackTrace stays null for an exception that was never
            // thrown, and inner exceptions are not copied.
            this.Message = ex.Message;
            this.StackTrace = ex.StackTrace;
        }
    }   
}

using System;
using System.Collections.Generic;

namespace GalsaZa.FileSystem.Windows.Rpc.Client
{
    /// <summary>
    /// Represents exception on client side when call RPC method.
    /// </summary>
    class GrpcException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GrpcException"/> class
        /// using exception of RPC packet.
        /// </summary>
        /// <param name="ex">Exception of RPC packet.</param>
        public GrpcException(Exception ex)
            : base("", ex)
        { }

        /// <summary>
        /// Gets a collection of key/value pairs that provide additional user-defined information about the exception.
        /// </summary>
        public override System.Collections.IDictionary Data => null;
    }
}

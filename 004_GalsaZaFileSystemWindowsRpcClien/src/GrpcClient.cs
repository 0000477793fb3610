using System;
using System.Xml.Serialization;
using Grpc.Core;

using GrpcDotNetNamedPipes;
using GalsaZa.FileSystem.Windows.Rpc.Generated;

namespace GalsaZa.FileSystem.Windows.Rpc.Client
{
    /// <summary>
    /// Grpc calls client. 
    /// </summary>   
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class GrpcClient
    {        
        /// <summary>
        /// Logger.
        /// </summary>
        public readonly ILogger Logger;

        /// <summary>
        /// Channel name to connect to.
        /// </summary>
        static string rpcCommunicationChannelName = null;

        /// <summary>
        /// Channel creation. The client is created on first use and the same instance is reused.
        /// </summary>
        private static Lazy<ShellExtensionRpc.ShellExtensionRpcClient> namedPipeChannel =
        new Lazy<ShellExtensionRpc.ShellExtensionRpcClient>(Connect);

        /// <summary>
        /// Named Pipe connection timeout.
        /// </summary>
        public const int ConnectionTimeoutMs = 1000;
        

        /// <summary>
        /// Initializes new instance of the Grpc client.
        /// </summary>
        /// <param name="channelName">Channel name to communicate with Named Pipes.</param>
        /// <param name="componentName">Component name used by the logger.</param>
        public GrpcClient(string channelName, string componentName)
        {
            
            // The static name is shared by all instances. Only the value present when RpcClient is
            // first read is used; names set later do not change the cached client.
            rpcCommunicationChannelName = channelName;
            Logger = new GrpcLogger(this, componentName);
        }

        /// <summary>
        /// Returns RPC client.
        /// </summary>
        public ShellExtensionRpc.ShellExtensionRpcClient RpcClient
        {
            // The first read runs Connect. If Connect throws, Lazy caches the exception and
            // rethrows it on every later read.
            get => namedPipeChannel.Value;
        }
        
        /// <summary>
        /// Connects to RPC server.
        /// </summary>
        /// <returns>RPC client.</returns>
        private static ShellExtensionRpc.ShellExtensionRpcClient Connect()
        {           
            // The timeout is in milliseconds, so a server that is not listening fails the call
            // after about one second.
            var channelOptions = new NamedPipeChannelOptions()
            {
                ConnectionTimeout = ConnectionTimeoutMs,
                ImpersonationLevel = System.Security.Principal.TokenImpersonationLevel.None
            };
            // "." targets a pipe server on the local machine.
            return new ShellExtensionRpc.ShellExtensionRpcClient(new NamedPipeChannel(".", rpcCommunicationChannelName, channelOptions));
        }        
    }
}

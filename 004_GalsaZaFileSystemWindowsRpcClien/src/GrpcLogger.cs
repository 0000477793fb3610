/*
 * Forwards log calls from an ILogger to a remote process as RPCs. Each log method builds a request
 * from its arguments and from the caller line, member and file that the compiler fills in. It then
 * sends the request through the GrpcClient's RpcClient, which is created on first access and then
 * shared by all GrpcClient instances. Null strings are sent as empty strings, and an exception is
 * sent as its ToString text. XmlSerialize stands apart and is not called by the log methods.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace GalsaZa.FileSystem.Windows.Rpc.Client
{
    /// <summary>
    /// Logger that sends messages over Grpc channel.
    /// </summary>   
    internal class GrpcLogger : ILogger
    {
        /// <summary>
        /// Owning client; the logger keeps it only to reach the shared RpcClient at call time, so
        /// no connection is made until the first log call.
        /// </summary>
        private readonly GrpcClient grpcClient;

        /// <inheritdoc/>
        public string ComponentName { get; }

        /// <summary>
        /// Initializes new instance of the GrpcLogger.
        /// </summary>
        /// <param name="componentName">Component name to use.</param>
        /// <param name="grpcClient">Grpc client.</param>
        internal GrpcLogger(GrpcClient grpcClient, string componentName)
        {
            this.grpcClient = grpcClient;
            // A null component name fails here, once, instead of producing requests with no
            // component on every later log call.
            this.ComponentName = componentName ?? throw new ArgumentNullException(nameof(componentName));
        }

        /// <inheritdoc/>
        public ILogger CreateLogger(string componentName)
        {
            // Each logger is bound to the one component name fixed in its constructor, so asking
            // for a child logger always throws.
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public void LogError(string message, string sourcePath = null, string targetPath = null, Exception ex = null, IOperationContext operationContext = null, IMetadata metadata = null, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = null, [CallerFilePath] string callerFilePath = null)
        {            
            // The first call through RpcClient connects using the channel name from the most
            // recently constructed GrpcClient, because that name is static and is read only once
            // when the lazy client is built.
            grpcClient.RpcClient.LogError(new Generated.LogErrorRequest()
            {
                ComponentName = this.ComponentName,
                Message = message ?? string.Empty,
                SourcePath = sourcePath ?? string.Empty,
                TargetPath = targetPath ?? string.Empty,
                ExSerialized = ex?.ToString() ?? string.Empty,
                CallerLineNumber = callerLineNumber,
                CallerMemberName = callerMemberName ?? string.Empty,
                CallerFilePath = callerFilePath ?? string.Empty
            }); ;

        }

        /// <inheritdoc/>
        public void LogMessage(string message, string sourcePath = null, string targetPath = null, IOperationContext operationContext = null, IMetadata metadata = null, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = null, [CallerFilePath] string callerFilePath = null)
        {            
            grpcClient.RpcClient.LogMessage(new Generated.LogMessageRequest()
            {
                ComponentName = this.ComponentName,
                Message = message ?? string.Empty,
                SourcePath = sourcePath ?? string.Empty,
                TargetPath = targetPath ?? string.Empty,
                CallerLineNumber = callerLineNumber,
                CallerMemberName = callerMemberName ?? string.Empty,
                CallerFilePath = callerFilePath ?? string.Empty
            }); ;

        }

        /// <inheritdoc/>
        public void LogDebug(string message, string sourcePath = null, string targetPath = null, IOperationContext operationContext = null, IMetadata metadata = null, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = null, [CallerFilePath] string callerFilePath = null)
        {
            // Debug entries reuse the LogMessageRequest shape and differ from LogMessage only in
            // the RPC method that is called.
            grpcClient.RpcClient.LogDebug(new Generated.LogMessageRequest()
            {
                ComponentName = this.ComponentName,
                Message = message ?? string.Empty,
                SourcePath = sourcePath ?? string.Empty,
                TargetPath = targetPath ?? string.Empty,
                CallerLineNumber = callerLineNumber,
                CallerMemberName = callerMemberName ?? string.Empty,
                CallerFilePath = callerFilePath ?? string.Empty
            }); ;
        }

        /// <summary>
        /// Returns serialized object.
        /// </summary>
        /// <param name="toSerialize">Object to serialize.</param>
        /// <returns>Serialized object as a string.</returns>
        public static string XmlSerialize<T>(T toSerialize)
        {
            // The serializer is chosen by the compile-time type T, not by the runtime type of
            // toSerialize.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            using (StringWriter textWriter = new StringWriter())
            {
                xmlSerializer.Serialize(textWriter, toSerialize);
                // Returns the XML text collected in the writer before the using block disposes it.
                return textWriter.ToString();
            }
        }


    }
}

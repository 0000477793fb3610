// Stand-in for the client side of the NuGet package GrpcDotNetNamedPipes (not served here): NamedPipeChannel and
// NamedPipeChannelOptions, with only the members that 004's GrpcClient calls, written over System.IO.Pipes.
// Each unary call opens its own pipe connection to a NamedPipeServer, sends the method name and the serialized
// request, and reads back the status and the serialized response. Streaming calls are not used by the callers.
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Threading;
using Grpc.Core;

namespace GrpcDotNetNamedPipes
{
    /// <summary>Options of a <see cref="NamedPipeChannel"/>.</summary>
    public class NamedPipeChannelOptions
    {
        /// <summary>Milliseconds to wait for the server to accept the connection.</summary>
        public int ConnectionTimeout { get; set; } = Timeout.Infinite;

        /// <summary>Impersonation level granted to the server.</summary>
        public TokenImpersonationLevel ImpersonationLevel { get; set; }
    }

    /// <summary>Call invoker that reaches a <see cref="NamedPipeServer"/> over a named pipe.</summary>
    public class NamedPipeChannel : CallInvoker
    {
        private readonly string serverName;
        private readonly string pipeName;
        private readonly NamedPipeChannelOptions options;

        public NamedPipeChannel(string serverName, string pipeName, NamedPipeChannelOptions options)
        {
            this.serverName = serverName;
            this.pipeName = pipeName;
            this.options = options;
        }

        public override TResponse BlockingUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions callOptions, TRequest request)
        {
            Status status;
            byte[] response;
            try
            {
                using var pipe = new NamedPipeClientStream(serverName, Payload.PipeName(pipeName), PipeDirection.InOut, PipeOptions.None, options.ImpersonationLevel);
                pipe.Connect(options.ConnectionTimeout);
                using var writer = new BinaryWriter(pipe, System.Text.Encoding.UTF8, true);
                byte[] payload = Payload.Serialize(method.RequestMarshaller, request);
                writer.Write(method.FullName);
                writer.Write(payload.Length);
                writer.Write(payload);
                writer.Flush();
                using var reader = new BinaryReader(pipe, System.Text.Encoding.UTF8, true);
                status = new Status((StatusCode)reader.ReadInt32(), reader.ReadString());
                response = reader.ReadBytes(reader.ReadInt32());
            }
            catch (Exception ex) when (ex is IOException || ex is TimeoutException)
            {
                throw new RpcException(new Status(StatusCode.Unavailable, ex.Message, ex));
            }
            if (status.StatusCode != StatusCode.OK)
            {
                throw new RpcException(status);
            }
            return Payload.Deserialize(method.ResponseMarshaller, response);
        }

        public override AsyncUnaryCall<TResponse> AsyncUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions callOptions, TRequest request)
            => throw new NotSupportedException();

        public override AsyncServerStreamingCall<TResponse> AsyncServerStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions callOptions, TRequest request)
            => throw new NotSupportedException();

        public override AsyncClientStreamingCall<TRequest, TResponse> AsyncClientStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions callOptions)
            => throw new NotSupportedException();

        public override AsyncDuplexStreamingCall<TRequest, TResponse> AsyncDuplexStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions callOptions)
            => throw new NotSupportedException();
    }
}

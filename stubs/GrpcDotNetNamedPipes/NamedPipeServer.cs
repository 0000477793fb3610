// Stand-in for the server side of the NuGet package GrpcDotNetNamedPipes (not served here): NamedPipeServer with its
// ServiceBinder, and NamedPipeServerOptions, with only the members that 002's ShellExtensionHost calls, written over
// System.IO.Pipes. It serves the unary methods bound through ServiceBinder, one call per pipe connection, in the
// framing that NamedPipeChannel writes.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;

namespace GrpcDotNetNamedPipes
{
    /// <summary>Options of a <see cref="NamedPipeServer"/>.</summary>
    public class NamedPipeServerOptions
    {
    }

    /// <summary>Hosts gRPC services on a named pipe.</summary>
    public class NamedPipeServer : IDisposable
    {
        private readonly string pipeName;
        private readonly ConcurrentDictionary<string, Func<byte[], ServerCallContext, Task<byte[]>>> methods = new();
        private readonly CancellationTokenSource cancellation = new();
        private Task listening;

        public NamedPipeServer(string pipeName, NamedPipeServerOptions options)
        {
            this.pipeName = pipeName;
            ServiceBinder = new Binder(this);
        }

        /// <summary>Binder that services register their methods with, before <see cref="Start"/>.</summary>
        public ServiceBinderBase ServiceBinder { get; }

        /// <summary>Starts accepting calls. An invalid or taken pipe name throws here.</summary>
        public void Start()
        {
            NamedPipeServerStream first = CreatePipe();
            listening = Task.Run(() => ListenAsync(first));
        }

        private NamedPipeServerStream CreatePipe() => new NamedPipeServerStream(Payload.PipeName(pipeName), PipeDirection.InOut,
            NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

        private async Task ListenAsync(NamedPipeServerStream pipe)
        {
            while (true)
            {
                try
                {
                    await pipe.WaitForConnectionAsync(cancellation.Token);
                }
                catch (OperationCanceledException)
                {
                    pipe.Dispose();
                    return;
                }
                NamedPipeServerStream connected = pipe;
                _ = Task.Run(() => ServeAsync(connected));
                pipe = CreatePipe();
            }
        }

        private async Task ServeAsync(NamedPipeServerStream pipe)
        {
            using (pipe)
            using (var reader = new BinaryReader(pipe, System.Text.Encoding.UTF8, true))
            using (var writer = new BinaryWriter(pipe, System.Text.Encoding.UTF8, true))
            {
                try
                {
                    string methodName = reader.ReadString();
                    byte[] request = reader.ReadBytes(reader.ReadInt32());
                    Status status = Status.DefaultSuccess;
                    byte[] response = Array.Empty<byte>();
                    if (!methods.TryGetValue(methodName, out var handler))
                    {
                        status = new Status(StatusCode.Unimplemented, methodName);
                    }
                    else
                    {
                        try
                        {
                            response = await handler(request, new PipeCallContext(methodName, cancellation.Token));
                        }
                        catch (RpcException ex)
                        {
                            status = ex.Status;
                        }
                        catch (Exception ex)
                        {
                            status = new Status(StatusCode.Unknown, ex.Message, ex);
                        }
                    }
                    writer.Write((int)status.StatusCode);
                    writer.Write(status.Detail ?? string.Empty);
                    writer.Write(response.Length);
                    writer.Write(response);
                    writer.Flush();
                }
                catch (IOException)
                {
                    // The client went away before the call was complete.
                }
            }
        }

        /// <summary>Stops accepting calls and releases the pipe name.</summary>
        public void Dispose()
        {
            cancellation.Cancel();
            listening?.Wait();
        }

        private sealed class Binder : ServiceBinderBase
        {
            private readonly NamedPipeServer server;

            public Binder(NamedPipeServer server) => this.server = server;

            public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, UnaryServerMethod<TRequest, TResponse> handler)
            {
                server.methods[method.FullName] = async (request, context) =>
                    Payload.Serialize(method.ResponseMarshaller, await handler(Payload.Deserialize(method.RequestMarshaller, request), context));
            }
        }

        private sealed class PipeCallContext : ServerCallContext
        {
            private readonly string method;
            private readonly CancellationToken cancellationToken;

            public PipeCallContext(string method, CancellationToken cancellationToken)
            {
                this.method = method;
                this.cancellationToken = cancellationToken;
            }

            protected override string MethodCore => method;
            protected override string HostCore => ".";
            protected override string PeerCore => "pipe";
            protected override DateTime DeadlineCore => DateTime.MaxValue;
            protected override Metadata RequestHeadersCore { get; } = new Metadata();
            protected override CancellationToken CancellationTokenCore => cancellationToken;
            protected override Metadata ResponseTrailersCore { get; } = new Metadata();
            protected override Status StatusCore { get; set; }
            protected override WriteOptions WriteOptionsCore { get; set; }
            protected override AuthContext AuthContextCore => new AuthContext(null, new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<AuthProperty>>());
            protected override ContextPropagationToken CreatePropagationTokenCore(ContextPropagationOptions options) => throw new NotSupportedException();
            protected override Task WriteResponseHeadersAsyncCore(Metadata responseHeaders) => Task.CompletedTask;
        }
    }
}

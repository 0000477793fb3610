using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows.Rpc.Client;
using GalsaZa.FileSystem.Windows.Rpc.Generated;
using GalsaZa.Tests.Windows;
using GrpcDotNetNamedPipes;
using Xunit;

namespace GalsaZa.Tests.Rpc
{
    [Collection(ShellExtensionChannel.Collection)]
    public class GrpcClientTests
    {
        private readonly ShellExtensionChannel channel;

        public GrpcClientTests(ShellExtensionChannel channel) => this.channel = channel;

        /// <summary>Host-side service that keeps what arrives, tagged with the method that received it.</summary>
        private class RecordingService : ShellExtensionRpc.ShellExtensionRpcBase
        {
            public readonly List<string> Calls = new List<string>();

            public override Task<Empty> LogError(LogErrorRequest r, ServerCallContext context)
            {
                Calls.Add($"Error|{r.ComponentName}|{r.Message}|{r.SourcePath}|{r.TargetPath}|{r.ExSerialized}|{r.CallerLineNumber}|{r.CallerMemberName}|{r.CallerFilePath}");
                return Task.FromResult(new Empty());
            }

            public override Task<Empty> LogMessage(LogMessageRequest r, ServerCallContext context) => Record("Message", r);

            public override Task<Empty> LogDebug(LogMessageRequest r, ServerCallContext context) => Record("Debug", r);

            private Task<Empty> Record(string kind, LogMessageRequest r)
            {
                Calls.Add($"{kind}|{r.ComponentName}|{r.Message}|{r.SourcePath}|{r.TargetPath}|{r.CallerLineNumber}|{r.CallerMemberName}|{r.CallerFilePath}");
                return Task.FromResult(new Empty());
            }
        }

        [Fact]
        public void LogCallsReachTheHostWithTheirFields()
        {
            // GrpcClient keeps the first channel name of the process: the one the engine tests use.
            string pipeName = channel.Name;
            RecordingService service = new RecordingService();
            using NamedPipeServer server = new NamedPipeServer(pipeName, new NamedPipeServerOptions());
            ShellExtensionRpc.BindService(server.ServiceBinder, service);
            server.Start();

            ILogger logger = new GrpcClient(pipeName, "ShellExtension").Logger;
            Exception ex = new InvalidOperationException("boom");
            logger.LogError("failed", @"C:\a.txt", @"C:\b.txt", ex, null, null, 11, "Upload", "Menu.cs");
            logger.LogMessage("listed", @"C:\dir", null, null, null, 22, "List", "Thumbnails.cs");
            logger.LogDebug("loaded", null, null, null, null, 33, "Load", "Overlay.cs");

            Assert.Equal(new[]
            {
                $@"Error|ShellExtension|failed|C:\a.txt|C:\b.txt|{ex}|11|Upload|Menu.cs",
                @"Message|ShellExtension|listed|C:\dir||22|List|Thumbnails.cs",
                "Debug|ShellExtension|loaded|||33|Load|Overlay.cs",
            }, service.Calls);
        }
    }
}

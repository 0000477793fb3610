using System;
using System.Threading.Tasks;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;
using GalsaZa.FileSystem.Windows.Rpc.Generated;

namespace App.Storage
{
    /// <summary>
    /// Receives the log calls of a shell extension and raises them as the engine's Error, Message and Debug events.
    /// </summary>
    internal class ShellExtensionRpcHandler : ShellExtensionRpc.ShellExtensionRpcBase
    {
        private readonly EngineWindows engine;

        /// <param name="engine">Engine whose events are raised.</param>
        /// <param name="logger">Logger of the host; not used: each call is logged through the engine under the component name the shell extension sent.</param>
        public ShellExtensionRpcHandler(EngineWindows engine, ILogger logger)
        {
            this.engine = engine;
        }

        public override Task<Empty> LogError(LogErrorRequest request, ServerCallContext context)
        {
            // Only the text of the exception crosses the process boundary; an empty text means no exception.
            Exception ex = string.IsNullOrEmpty(request.ExSerialized) ? null : new Exception(request.ExSerialized);
            engine.CreateLogger(request.ComponentName).LogError(request.Message, request.SourcePath, request.TargetPath, ex, null, null,
                request.CallerLineNumber, request.CallerMemberName, request.CallerFilePath);
            return Task.FromResult(new Empty());
        }

        public override Task<Empty> LogMessage(LogMessageRequest request, ServerCallContext context)
        {
            engine.CreateLogger(request.ComponentName).LogMessage(request.Message, request.SourcePath, request.TargetPath, null, null,
                request.CallerLineNumber, request.CallerMemberName, request.CallerFilePath);
            return Task.FromResult(new Empty());
        }

        public override Task<Empty> LogDebug(LogMessageRequest request, ServerCallContext context)
        {
            engine.CreateLogger(request.ComponentName).LogDebug(request.Message, request.SourcePath, request.TargetPath, null, null,
                request.CallerLineNumber, request.CallerMemberName, request.CallerFilePath);
            return Task.FromResult(new Empty());
        }
    }
}

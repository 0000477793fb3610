using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;
using GalsaZa.FileSystem.Windows.Rpc.Client;
using Grpc.Core;
using VirtualDrive;
using Xunit;

namespace GalsaZa.Tests.Windows
{
    public class ShellExtensionLogTests : VirtualDriveTest
    {
        [Fact]
        public async Task AShellExtensionLogsIntoTheRunningEngine()
        {
            VirtualEngine engine = Engine;
            List<string> events = new List<string>();
            engine.Error += (sender, e) => events.Add($"Error|{e.ComponentName}|{e.Message}|{e.SourcePath}|{e.TargetPath}|{e.Exception?.Message}|{e.CallerLineNumber}|{e.CallerMemberName}|{e.CallerFilePath}");
            engine.Message += (sender, e) => events.Add($"Message|{e.ComponentName}|{e.Message}|{e.SourcePath}|{e.TargetPath}|{e.CallerLineNumber}|{e.CallerMemberName}|{e.CallerFilePath}");
            engine.Debug += (sender, e) => { if (e.ComponentName == "ShellExtension") events.Add($"Debug|{e.ComponentName}|{e.Message}|{e.SourcePath}|{e.TargetPath}|{e.CallerLineNumber}|{e.CallerMemberName}|{e.CallerFilePath}"); };
            await engine.StartEngineAsync(processChanges: false);

            ILogger logger = new GrpcClient(RpcChannel.GetChannelName(UserRoot), "ShellExtension").Logger;
            Exception ex = new InvalidOperationException("boom");
            logger.LogError("failed", "/a.txt", "/b.txt", ex, null, null, 11, "Upload", "Menu.cs");
            logger.LogMessage("listed", "/dir", null, null, null, 22, "List", "Thumbnails.cs");
            logger.LogDebug("loaded", null, null, null, null, 33, "Load", "Overlay.cs");

            Assert.Equal(new[]
            {
                $"Error|ShellExtension|failed|/a.txt|/b.txt|{ex}|11|Upload|Menu.cs",
                "Message|ShellExtension|listed|/dir||22|List|Thumbnails.cs",
                "Debug|ShellExtension|loaded|||33|Load|Overlay.cs",
            }, events);
            // The host stops with the engine.
            await engine.StopAsync();
            Assert.Throws<RpcException>(() => logger.LogDebug("after the stop"));
        }
    }
}

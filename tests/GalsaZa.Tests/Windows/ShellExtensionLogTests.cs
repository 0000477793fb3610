using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using App.Reflection;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;
using GalsaZa.FileSystem.Windows.Rpc.Client;
using Grpc.Core;
using VirtualDrive;
using Xunit;

namespace GalsaZa.Tests.Windows
{
    /// <summary>
    /// A sync root and its RPC channel name, shared by the tests that log through GrpcClient: its
    /// client is static and keeps the first channel name of the process, so they all use this one.
    /// </summary>
    public class ShellExtensionChannel : VirtualDriveTest
    {
        public const string Collection = "Shell extension channel";

        public readonly string Name;

        public ShellExtensionChannel()
        {
            CldApi.CfRegisterSyncRoot(UserRoot);
            Name = RpcChannel.GetChannelName(UserRoot);
        }

        public VirtualEngine VirtualEngine => Engine;
    }

    [CollectionDefinition(ShellExtensionChannel.Collection)]
    public class ShellExtensionChannelCollection : ICollectionFixture<ShellExtensionChannel>
    {
    }

    [Collection(ShellExtensionChannel.Collection)]
    public class ShellExtensionLogTests
    {
        private readonly ShellExtensionChannel channel;

        public ShellExtensionLogTests(ShellExtensionChannel channel) => this.channel = channel;

        [Fact]
        public async Task AShellExtensionLogsIntoTheRunningEngine()
        {
            VirtualEngine engine = channel.VirtualEngine;
            List<string> events = new List<string>();
            engine.Error += (sender, e) => events.Add($"Error|{e.ComponentName}|{e.Message}|{e.SourcePath}|{e.TargetPath}|{e.Exception?.Message}|{e.CallerLineNumber}|{e.CallerMemberName}|{e.CallerFilePath}");
            engine.Message += (sender, e) => events.Add($"Message|{e.ComponentName}|{e.Message}|{e.SourcePath}|{e.TargetPath}|{e.CallerLineNumber}|{e.CallerMemberName}|{e.CallerFilePath}");
            engine.Debug += (sender, e) => { if (e.ComponentName == "ShellExtension") events.Add($"Debug|{e.ComponentName}|{e.Message}|{e.SourcePath}|{e.TargetPath}|{e.CallerLineNumber}|{e.CallerMemberName}|{e.CallerFilePath}"); };
            await engine.StartAsync(processChanges: false);

            ILogger logger = new GrpcClient(channel.Name, "ShellExtension").Logger;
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

using System;
using App.Storage;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;
using GalsaZa.FileSystem.Windows.Rpc.Generated;
using GrpcDotNetNamedPipes;

namespace App.Storage
{
    internal class ShellExtensionHost : IDisposable
    {
        /// <summary>
        /// Gets whether rpc server is currently running.
        /// </summary>
        public bool IsRunning => _rpcServer != null;

        private readonly ILogger _logger;
        private readonly string _pipeName;
        private IDisposable _rpcServer;
        private readonly EngineWindows engine;

        public ShellExtensionHost(string pipeName, EngineWindows engine, ILogger logger)
        {
            _logger = logger.CreateLogger(Localization.StringTable.DecodedText48());
            _pipeName = pipeName;
            this.engine = engine;
        }

        public void Start()
        {
            NamedPipeServer rpcServer = null;
            try
            {
                // Restarting disposes any running server first, so only one pipe server is held at
                // a time.
                if (_rpcServer != null)
                    Stop();

                rpcServer = new NamedPipeServer(_pipeName, new NamedPipeServerOptions());

                ShellExtensionRpc.BindService(rpcServer.ServiceBinder, new ShellExtensionRpcHandler(engine, _logger));

                rpcServer.Start();

                // Assigned only after Start succeeds, so IsRunning stays false if binding or
                // starting throws.
                _rpcServer = rpcServer;

                _logger.LogDebug("Rpc server started.", _pipeName);
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed, and the caller learns about them only through
                // IsRunning. A server created before the failure is released.
                rpcServer?.Dispose();
                _logger.LogError($"{e.Message}");
            }
        }

        public void Stop()
        {
            if (_rpcServer != null)
            {
                _rpcServer.Dispose();
                // Clearing the field makes repeated Stop or Dispose calls do nothing.
                _rpcServer = null;

                _logger.LogDebug("Rpc server stopped.", _pipeName);
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}

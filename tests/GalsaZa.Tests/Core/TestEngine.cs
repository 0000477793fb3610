using System;
using System.Threading;
using System.Threading.Tasks;
using GalsaZa.FileSystem;

namespace GalsaZa.Tests.Core
{
    /// <summary>
    /// The engine as the library's caller writes it: a subclass of Engine that moves its own state.
    /// </summary>
    internal class TestEngine : Engine
    {
        public TestEngine(string license = null, string licenseDomain = null, string path = "/tmp/galsaza") : base(license, licenseDomain, path) { }

        public override Task StartAsync(bool processChanges = true, CancellationToken cancellationToken = default)
        {
            State = EngineState.Starting;
            State = EngineState.Running;
            return Task.CompletedTask;
        }

        public override Task StopAsync()
        {
            State = EngineState.Stopped;
            return Task.CompletedTask;
        }

        public override Task<IFileSystemItem> GetFileSystemItemAsync(byte[] itemId, FileSystemItemType itemType, IContext context, ILogger logger = null) => throw new NotSupportedException();
        public override Task<bool> FilterAsync(SyncDirection direction, OperationType operationType, string userFileSystemPath, FileSystemItemType itemType, string userFileSystemNewPath, IOperationContext operationContext) => Task.FromResult(false);
        public override void SetRemoteStorageRootItemId(byte[] remoteStorageRootItemId) { }
        public override IServerCollectionNotifications ServerNotifications(string userFileSystemPath = null, ILogger logger = null) => throw new NotSupportedException();
        public override IServerCollectionNotifications ServerNotifications(byte[] remoteStorageItemId, ILogger logger = null) => throw new NotSupportedException();
    }
}

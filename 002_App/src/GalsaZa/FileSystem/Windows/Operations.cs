using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GalsaZa.FileSystem.Windows
{
    /// <summary>A move found by the outgoing sync, with the ids and names before and after.</summary>
    public class MoveOperation2 : MoveOperation
    {
        private string oldName;
        private ulong? oldParentId;
        private RemoteItemInfo remoteItemInfo;
        private ulong fileId;
        private string newName;
        private ulong newParentId;

        public void SetOldName(string value) => oldName = value;
        public string GetOldName() => oldName;
        public void SetOldParentId(ulong? value) => oldParentId = value;
        public ulong? GetOldParentId() => oldParentId;
        public void SetRemoteItemInfo(RemoteItemInfo value) => remoteItemInfo = value;
        public RemoteItemInfo GetRemoteItemInfo() => remoteItemInfo;
        public void SetFileId(ulong value) => fileId = value;
        public ulong GetFileId() => fileId;
        public void SetNewName(string value) => newName = value;
        public string GetNewName() => newName;
        public void SetNewParentId(ulong value) => newParentId = value;
        public ulong GetNewParentId() => newParentId;
    }

    /// <summary>A create (or, found by the delete scan, a delete) that the outgoing sync found, with the store record it concerns.</summary>
    public class CreateOperation : Operation
    {
        private ulong recordId;
        private RemoteItemInfo remoteItemInfo;

        public void SetRecordId(ulong value) => recordId = value;
        public ulong GetRecordId() => recordId;
        public void SetRemoteItemInfo(RemoteItemInfo value) => remoteItemInfo = value;
        public RemoteItemInfo GetRemoteItemInfo() => remoteItemInfo;
    }

    /// <summary>An engine that sends the outgoing sync's operations to the remote storage in batches.</summary>
    public interface IBatch
    {
        /// <summary>Moves items in the remote storage.</summary>
        Task MoveAsync(IEnumerable<MoveOperation> operations, CancellationToken cancellationToken = default);

        /// <summary>Updates items in the remote storage.</summary>
        Task UpdateAsync(IEnumerable<Operation> operations, CancellationToken cancellationToken = default);

        /// <summary>Deletes items in the remote storage.</summary>
        Task DeleteAsync(IEnumerable<Operation> operations, CancellationToken cancellationToken = default);
    }

    /// <summary>Raised when the state of the sync service changes.</summary>
    public delegate void SyncronizationEvent(object sender, SynchEventArgs e);

    /// <summary>The synchronization service of an engine.</summary>
    public interface ISyncService
    {
        /// <summary>Current state.</summary>
        SynchronizationState SyncState { get; }

        /// <summary>Raised before the state changes.</summary>
        event SyncronizationEvent BeforeStateChanged;

        /// <summary>Raised after the state changed.</summary>
        event SyncronizationEvent StateChanged;
    }

    /// <summary>Data the store keeps for an id: the parent id and name of the item.</summary>
    public class RemoteIdInfo
    {
        /// <summary>Version of the record.</summary>
        public byte Version { get; set; }
        /// <summary>File id of the item.</summary>
        public ulong Id { get; set; }
        /// <summary>File id of the parent folder.</summary>
        public ulong ParentId { get; set; }
        /// <summary>Name of the item.</summary>
        public string Name { get; set; }
    }
}

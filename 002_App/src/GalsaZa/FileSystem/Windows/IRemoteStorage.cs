using System.Threading;
using System.Threading.Tasks;
using App.Storage;
using WindowsApi;

namespace GalsaZa.FileSystem.Windows
{
    /// <summary>The store of remote item data that placeholders are read and restored from.</summary>
    internal interface IRemoteStorage
    {
        /// <summary>Whether the store keeps data.</summary>
        bool IsActive { get; }

        /// <summary>Content cache of the store, which resolves paths by stored keys.</summary>
        ContentCache Changes { get; }

        Task WriteItemAsync(ItemIdentity item, byte[] data, CancellationToken cancellationToken = default);

        Task<(bool, RemoteIdInfo)> TryReadEntryAsync(ulong id);

        Task<(bool, byte[], ErrorInfo)> ReadDataWithStatusAsync(ulong id, string name, CancellationToken cancellationToken);

        Task<(bool, byte[])> TryReadBytesAsync(ulong id, CancellationToken cancellationToken);
    }
}

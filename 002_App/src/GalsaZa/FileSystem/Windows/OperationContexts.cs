using GalsaZa.FileSystem;

namespace GalsaZa.FileSystem.Windows
{
    /// <summary>Context of an operation the operating system asked for.</summary>
    public interface IWindowsOperationContext : IOperationContext
    {
        /// <summary>File id of the item.</summary>
        ulong FileId { get; }

        /// <summary>The identity the placeholder holds.</summary>
        byte[] FileIdentityData { get; }

        /// <summary>Size of the file.</summary>
        long FileSize { get; }
    }

    /// <summary>Context of a move the operating system asked for.</summary>
    public interface IWindowsMoveContext : IWindowsOperationContext
    {
    }

    /// <summary>Context of an operation on an item.</summary>
    public class WindowsOperationContextBase : IWindowsOperationContext
    {
        /// <inheritdoc />
        public IFileSystemFilter Filter { get; set; }

        /// <inheritdoc />
        public IProcessInfo ProcessInfo { get; set; }

        /// <inheritdoc />
        public ICustomData Properties { get; }

        /// <inheritdoc />
        public byte[] RemoteStorageItemId { get; set; }

        /// <inheritdoc />
        public ulong FileId { get; set; }

        /// <inheritdoc />
        public byte[] FileIdentityData { get; set; }

        /// <inheritdoc />
        public long FileSize { get; set; }

        /// <summary>Initializes the context.</summary>
        public WindowsOperationContextBase(byte[] remoteStorageItemId, ICustomData properties)
        {
            RemoteStorageItemId = remoteStorageItemId;
            Properties = properties;
        }
    }

    /// <summary>Context of a move.</summary>
    public class MoveContext : WindowsOperationContextBase, IWindowsMoveContext
    {
        /// <summary>Path of the item before the move.</summary>
        public string SourcePath { get; }

        /// <summary>Path of the item after the move.</summary>
        public string TargetPath { get; }

        /// <summary>Initializes the context.</summary>
        public MoveContext(byte[] remoteStorageItemId, string sourcePath, string targetPath, ICustomData properties)
            : base(remoteStorageItemId, properties)
        {
            SourcePath = sourcePath;
            TargetPath = targetPath;
        }
    }
}

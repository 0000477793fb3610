using System.Runtime.InteropServices;

namespace Handles
{
    /// <summary>A file-system safe handle; only its raw value is read.</summary>
    internal sealed class FspFileSystemSafeHandle : SafeHandle
    {
        public FspFileSystemSafeHandle() : base(System.IntPtr.Zero, true) { }

        public override bool IsInvalid => handle == System.IntPtr.Zero;

        protected override bool ReleaseHandle() => true;
    }
}

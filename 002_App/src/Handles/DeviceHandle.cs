/*
 * Wraps a device handle value and converts both ways with AnyHandle, so a device handle passed
 * around as AnyHandle turns back into a DeviceHandle without a cast.
 */
using App.Reflection;

namespace Handles
{
    /// <summary>
    /// Wrapper for HANDLE struct
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{handle}")]
    internal struct DeviceHandle : IHandleOwner, IHandleCheck, INativeHandle
    {
        System.IntPtr handle;

        public DeviceHandle(System.IntPtr h) => handle = h;

        [System.Runtime.CompilerServices.SpecialName]
        public static DeviceHandle Zero() => new DeviceHandle(System.IntPtr.Zero);

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsZero() => this.handle == System.IntPtr.Zero;

        public static explicit operator System.IntPtr(DeviceHandle h) => h.handle;

        public static implicit operator DeviceHandle(System.IntPtr h) => new DeviceHandle(h);
        /// <summary>
        /// Unwraps through AnyHandle's explicit IntPtr cast and keeps the number unchanged;
        /// AnyHandle records no source type, so an AnyHandle made from a FontHandle holding 0x40
        /// becomes a DeviceHandle holding 0x40.
        /// </summary>
        public static implicit operator DeviceHandle(AnyHandle h) => new DeviceHandle((System.IntPtr)h);

        public static bool operator !=(DeviceHandle h1, DeviceHandle h2) => !(h1 == h2);
        public static bool operator ==(DeviceHandle h1, DeviceHandle h2) => h1.Equals(h2);
        public override bool Equals(object obj) => obj is DeviceHandle o && this.handle == o.handle;

        public override int GetHashCode() => handle.GetHashCode();

        public System.IntPtr ToIntPtr() => this.handle;
    }
}

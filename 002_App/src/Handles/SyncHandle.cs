/*
 * Wraps a synchronization handle value in a struct around one IntPtr, with value equality and a
 * zero test.
 */
using App.Reflection;

namespace Handles
{
    /// <summary>
    /// Wrapper for HANDLE struct
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{handle}")]
    internal struct SyncHandle : IHandleCheck, INativeHandle
    {
#pragma warning disable IDE0044 // Add readonly modifier
        System.IntPtr handle;
#pragma warning restore IDE0044 // Add readonly modifier

        public SyncHandle(System.IntPtr h) => handle = h;

        [System.Runtime.CompilerServices.SpecialName]
        public static SyncHandle Zero() => new SyncHandle(System.IntPtr.Zero);

        /// <summary>
        /// True for Zero() and for default(SyncHandle), both of which hold IntPtr.Zero.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public bool IsZero() => this.handle == System.IntPtr.Zero;

        public static explicit operator System.IntPtr(SyncHandle h) => h.handle;

        public static implicit operator SyncHandle(System.IntPtr h) => new SyncHandle(h);

        public static bool operator !=(SyncHandle h1, SyncHandle h2) => !(h1 == h2);
        public static bool operator ==(SyncHandle h1, SyncHandle h2) => h1.Equals(h2);
        /// <summary>
        /// A boxed SyncHandle with the same number matches; anything else, null included, gives
        /// false.
        /// </summary>
        public override bool Equals(object obj) => obj is SyncHandle o && this.handle == o.handle;

        public override int GetHashCode() => handle.GetHashCode();

        public System.IntPtr ToIntPtr() => this.handle;
    }
}

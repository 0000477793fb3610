/*
 * Wraps a port handle value as a typed IntPtr with value equality and a zero test.
 */
using App.Reflection;

namespace Native
{
    /// <summary>
    /// Wrapper for HANDLE struct
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{handle}")]
    internal struct PortHandle : IHandleCarrier, INativeHandle
    {
        /// <summary>
        /// default(PortHandle) leaves this at zero, equal to Zero().
        /// </summary>
        System.IntPtr handle;

        public PortHandle(System.IntPtr h) => handle = h;

        [System.Runtime.CompilerServices.SpecialName]
        public static PortHandle Zero() => new PortHandle(System.IntPtr.Zero);

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsZero() => this.handle == System.IntPtr.Zero;

        public static explicit operator System.IntPtr(PortHandle h) => h.handle;

        /// <summary>
        /// Implicit, so an IntPtr assigns to a PortHandle without a cast.
        /// </summary>
        public static implicit operator PortHandle(System.IntPtr h) => new PortHandle(h);

        public static bool operator !=(PortHandle h1, PortHandle h2) => !(h1 == h2);
        public static bool operator ==(PortHandle h1, PortHandle h2) => h1.Equals(h2);
        /// <summary>
        /// Compares stored numbers; PortHandle 0x8 equals PortHandle 0x8, and a boxed IntPtr 0x8
        /// does not.
        /// </summary>
        public override bool Equals(object obj) => obj is PortHandle o && this.handle == o.handle;

        public override int GetHashCode() => handle.GetHashCode();

        public System.IntPtr ToIntPtr() => this.handle;
    }
}

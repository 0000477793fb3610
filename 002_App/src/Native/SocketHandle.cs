/*
 * Wraps a socket handle value as a typed IntPtr with value equality, a zero test and conversions.
 */
using App.Reflection;

namespace Native
{
    /// <summary>
    /// Wrapper for HANDLE struct
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{handle}")]
    internal struct SocketHandle : IHandleCarrier, INativeHandle
    {
        System.IntPtr handle;

        /// <summary>
        /// Keeps the number as given; nothing is checked.
        /// </summary>
        public SocketHandle(System.IntPtr h) => handle = h;

        [System.Runtime.CompilerServices.SpecialName]
        public static SocketHandle Zero() => new SocketHandle(System.IntPtr.Zero);

        /// <summary>
        /// Zero is the only value reported as empty; -1 counts as a set value.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public bool IsZero() => this.handle == System.IntPtr.Zero;

        public static explicit operator System.IntPtr(SocketHandle h) => h.handle;

        public static implicit operator SocketHandle(System.IntPtr h) => new SocketHandle(h);

        public static bool operator !=(SocketHandle h1, SocketHandle h2) => !(h1 == h2);
        public static bool operator ==(SocketHandle h1, SocketHandle h2) => h1.Equals(h2);
        /// <summary>
        /// Compares stored numbers; any object that is not a SocketHandle gives false.
        /// </summary>
        public override bool Equals(object obj) => obj is SocketHandle o && this.handle == o.handle;

        public override int GetHashCode() => handle.GetHashCode();

        /// <summary>
        /// Same number as the explicit cast.
        /// </summary>
        public System.IntPtr ToIntPtr() => this.handle;
    }
}

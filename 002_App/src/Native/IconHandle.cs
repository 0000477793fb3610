/*
 * Wraps an icon handle value in the Native namespace as a typed IntPtr with conversions, equality
 * and a zero test.
 */
using App.Reflection;

namespace Native
{
    /// <summary>
    /// Wrapper for HANDLE struct
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{handle}")]
    internal struct IconHandle : IHandleCarrier, INativeHandle
    {
        System.IntPtr handle;

        public IconHandle(System.IntPtr h) => handle = h;

        [System.Runtime.CompilerServices.SpecialName]
        public static IconHandle Zero() => new IconHandle(System.IntPtr.Zero);

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsZero() => this.handle == System.IntPtr.Zero;

        public static explicit operator System.IntPtr(IconHandle h) => h.handle;

        /// <summary>
        /// Implicit, so any IntPtr becomes an IconHandle; IntPtr.Zero yields one for which IsZero
        /// is true.
        /// </summary>
        public static implicit operator IconHandle(System.IntPtr h) => new IconHandle(h);

        public static bool operator !=(IconHandle h1, IconHandle h2) => !(h1 == h2);
        public static bool operator ==(IconHandle h1, IconHandle h2) => h1.Equals(h2);
        /// <summary>
        /// Compares numbers: IconHandle 0x20 equals IconHandle 0x20 and nothing of another type.
        /// </summary>
        public override bool Equals(object obj) => obj is IconHandle o && this.handle == o.handle;

        public override int GetHashCode() => handle.GetHashCode();

        /// <summary>
        /// Returns the same number as the explicit cast.
        /// </summary>
        public System.IntPtr ToIntPtr() => this.handle;
    }
}

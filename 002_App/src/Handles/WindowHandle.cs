/*
 * Wraps a window handle value and converts implicitly into AnyHandle through AnyHandle's own
 * operator, though no conversion back from AnyHandle is defined here.
 */
using App.Reflection;

namespace Handles
{
    /// <summary>
    /// Wrapper for HANDLE struct
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{handle}")]
    internal struct WindowHandle : INativeHandle
    {
        System.IntPtr handle;

        public WindowHandle(System.IntPtr h) => handle = h;

        [System.Runtime.CompilerServices.SpecialName]
        public static WindowHandle Zero() => new WindowHandle(System.IntPtr.Zero);

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsZero() => this.handle == System.IntPtr.Zero;

        public static explicit operator System.IntPtr(WindowHandle h) => h.handle;

        /// <summary>
        /// Implicit from IntPtr, so a raw window value from native code assigns without a cast.
        /// </summary>
        public static implicit operator WindowHandle(System.IntPtr h) => new WindowHandle(h);

        public static bool operator !=(WindowHandle h1, WindowHandle h2) => !(h1 == h2);
        public static bool operator ==(WindowHandle h1, WindowHandle h2) => h1.Equals(h2);
        /// <summary>
        /// Compares stored numbers only; a WindowHandle and an AnyHandle compared with == go
        /// through AnyHandle's operator, since only that direction converts.
        /// </summary>
        public override bool Equals(object obj) => obj is WindowHandle o && this.handle == o.handle;

        public override int GetHashCode() => handle.GetHashCode();

        public System.IntPtr ToIntPtr() => this.handle;
    }
}

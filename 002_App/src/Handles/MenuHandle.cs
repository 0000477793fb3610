/*
 * Wraps a menu handle value with value equality and implicit conversions in from IntPtr and from
 * AnyHandle.
 */
using App.Reflection;

namespace Handles
{
    /// <summary>
    /// Wrapper for HANDLE struct
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{handle}")]
    internal struct MenuHandle : IHandleOwner, IHandleCheck, INativeHandle
    {
        System.IntPtr handle;

        public MenuHandle(System.IntPtr h) => handle = h;

        [System.Runtime.CompilerServices.SpecialName]
        public static MenuHandle Zero() => new MenuHandle(System.IntPtr.Zero);

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsZero() => this.handle == System.IntPtr.Zero;

        public static explicit operator System.IntPtr(MenuHandle h) => h.handle;

        public static implicit operator MenuHandle(System.IntPtr h) => new MenuHandle(h);

        /// <summary>
        /// Keeps the AnyHandle's number as is, e.g. an AnyHandle holding 0x2A gives MenuHandle
        /// 0x2A, whatever type it came from.
        /// </summary>
        public static implicit operator MenuHandle(AnyHandle h) => new MenuHandle((System.IntPtr)h);

        public static bool operator !=(MenuHandle h1, MenuHandle h2) => !(h1 == h2);
        public static bool operator ==(MenuHandle h1, MenuHandle h2) => h1.Equals(h2);
        /// <summary>
        /// Compares stored numbers only; Equals with a boxed AnyHandle of the same value gives
        /// false because the type test fails.
        /// </summary>
        public override bool Equals(object obj) => obj is MenuHandle o && this.handle == o.handle;

        public override int GetHashCode() => handle.GetHashCode();
        public System.IntPtr ToIntPtr() => this.handle;
    }
}

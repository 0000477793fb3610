/*
 * Wraps a library handle value and converts both ways with AnyHandle, so passing one through
 * AnyHandle and back gives a LibraryHandle equal to the first.
 */
using App.Reflection;

namespace Handles
{
    /// <summary>
    /// Wrapper for HANDLE struct
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{handle}")]
    internal struct LibraryHandle : IHandleOwner, IHandleCheck, INativeHandle
    {
        System.IntPtr handle;

        public LibraryHandle(System.IntPtr h) => handle = h;

        [System.Runtime.CompilerServices.SpecialName]
        public static LibraryHandle Zero() => new LibraryHandle(System.IntPtr.Zero);

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsZero() => this.handle == System.IntPtr.Zero;

        public static explicit operator System.IntPtr(LibraryHandle h) => h.handle;

        public static implicit operator LibraryHandle(System.IntPtr h) => new LibraryHandle(h);

        /// <summary>
        /// Reads the number with AnyHandle's explicit cast; whatever handle the AnyHandle was made
        /// from, the LibraryHandle gets that same value.
        /// </summary>
        public static implicit operator LibraryHandle(AnyHandle h) => new LibraryHandle((System.IntPtr)h);

        public static bool operator !=(LibraryHandle h1, LibraryHandle h2) => !(h1 == h2);
        public static bool operator ==(LibraryHandle h1, LibraryHandle h2) => h1.Equals(h2);
        public override bool Equals(object obj) => obj is LibraryHandle o && this.handle == o.handle;

        /// <summary>
        /// Hash of the stored IntPtr, consistent with Equals.
        /// </summary>
        public override int GetHashCode() => handle.GetHashCode();

        /// <summary>
        /// Same value as the explicit IntPtr cast, as a method call.
        /// </summary>
        public System.IntPtr ToIntPtr() => this.handle;
    }
}

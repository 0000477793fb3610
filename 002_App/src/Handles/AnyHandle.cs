/*
 * Wraps one raw handle value and accepts ten typed handle structs implicitly, so one AnyHandle
 * parameter can take any of them; DeviceHandle, FontHandle, LibraryHandle and MenuHandle convert
 * back from it.
 */
using App.Reflection;

namespace Handles
{
    /// <summary>
    /// Wrapper for HANDLE struct
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{handle}")]
    internal struct AnyHandle : IHandleOwner, IHandleCheck, INativeHandle
    {
        /// <summary>
        /// The only state; default(AnyHandle) holds zero and so equals Zero().
        /// </summary>
        System.IntPtr handle;

        public AnyHandle(System.IntPtr h) => handle = h;

        [System.Runtime.CompilerServices.SpecialName]
        public static AnyHandle Zero() => new AnyHandle(System.IntPtr.Zero);

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsZero() => this.handle == System.IntPtr.Zero;

        public static explicit operator System.IntPtr(AnyHandle h) => h.handle;

        public static implicit operator AnyHandle(System.IntPtr h) => new AnyHandle(h);

        /// <summary>
        /// Each conversion unwraps through that type's explicit IntPtr cast and rewraps the same
        /// number, so no value changes.
        /// </summary>
        public static implicit operator AnyHandle(ConnectionHandle h) => new AnyHandle((System.IntPtr)h);
        public static implicit operator AnyHandle(SessionHandle h) => new AnyHandle((System.IntPtr)h);
        public static implicit operator AnyHandle(TempHandle h) => new AnyHandle((System.IntPtr)h);
        public static implicit operator AnyHandle(HandleValue h) => new AnyHandle((System.IntPtr)h);
        public static implicit operator AnyHandle(DeviceHandle h) => new AnyHandle((System.IntPtr)h);
        public static implicit operator AnyHandle(CertificateHandle h) => new AnyHandle((System.IntPtr)h);
        public static implicit operator AnyHandle(WindowHandle h) => new AnyHandle((System.IntPtr)h);
        public static implicit operator AnyHandle(MenuHandle h) => new AnyHandle((System.IntPtr)h);

        public static implicit operator AnyHandle(LibraryHandle h) => new AnyHandle((System.IntPtr)h);
        public static implicit operator AnyHandle(FontHandle h) => new AnyHandle((System.IntPtr)h);

        public static bool operator !=(AnyHandle h1, AnyHandle h2) => !(h1 == h2);
        public static bool operator ==(AnyHandle h1, AnyHandle h2) => h1.Equals(h2);
        /// <summary>
        /// Only a boxed AnyHandle matches, so Equals with a boxed WindowHandle of the same value is
        /// false, while anyHandle == windowHandle is true because the WindowHandle converts to
        /// AnyHandle first.
        /// </summary>
        public override bool Equals(object obj) => obj is AnyHandle o && this.handle == o.handle;

        /// <summary>
        /// Hash of the stored IntPtr, so equal values hash alike.
        /// </summary>
        public override int GetHashCode() => handle.GetHashCode();

        public System.IntPtr ToIntPtr() => this.handle;
    }
}

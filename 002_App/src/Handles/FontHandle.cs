/*
 * Wraps a font handle value and takes AnyHandle implicitly, so a font handle stored as AnyHandle
 * comes back as the same number.
 */
using App.Reflection;

namespace Handles
{
    /// <summary>
    /// Wrapper for HANDLE struct
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{handle}")]
    internal struct FontHandle : IHandleOwner, IHandleCheck, INativeHandle
    {
        System.IntPtr handle;

        public FontHandle(System.IntPtr h) => handle = h;

        [System.Runtime.CompilerServices.SpecialName]
        public static FontHandle Zero() => new FontHandle(System.IntPtr.Zero);

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsZero() => this.handle == System.IntPtr.Zero;

        public static explicit operator System.IntPtr(FontHandle h) => h.handle;

        public static implicit operator FontHandle(System.IntPtr h) => new FontHandle(h);

        /// <summary>
        /// Uses AnyHandle's explicit IntPtr cast and rewraps; no type check is possible because
        /// AnyHandle keeps only the number.
        /// </summary>
        public static implicit operator FontHandle(AnyHandle h) => new FontHandle((System.IntPtr)h);

        public static bool operator !=(FontHandle h1, FontHandle h2) => !(h1 == h2);
        public static bool operator ==(FontHandle h1, FontHandle h2) => h1.Equals(h2);
        /// <summary>
        /// Two FontHandle values are equal whenever their IntPtr values are equal, however each was
        /// obtained.
        /// </summary>
        public override bool Equals(object obj) => obj is FontHandle o && this.handle == o.handle;

        public override int GetHashCode() => handle.GetHashCode();

        public System.IntPtr ToIntPtr() => this.handle;
    }
}

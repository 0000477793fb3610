/*
 * Wraps a palette handle value as a typed IntPtr with value equality; it carries no
 * DebuggerDisplay attribute.
 */
using App.Reflection;

namespace Handles
{
    /// <summary>
    /// Wrapper for HANDLE struct
    /// </summary>
    internal struct PaletteHandle : INativeHandle
    {
        System.IntPtr handle;

        /// <summary>
        /// Stores the value as given, without validation.
        /// </summary>
        public PaletteHandle(System.IntPtr h) => handle = h;

        [System.Runtime.CompilerServices.SpecialName]
        public static PaletteHandle Zero() => new PaletteHandle(System.IntPtr.Zero);

        /// <summary>
        /// True only for IntPtr.Zero, the value both Zero() and default(PaletteHandle) hold.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public bool IsZero() => this.handle == System.IntPtr.Zero;

        public static explicit operator System.IntPtr(PaletteHandle h) => h.handle;

        public static implicit operator PaletteHandle(System.IntPtr h) => new PaletteHandle(h);

        public static bool operator !=(PaletteHandle h1, PaletteHandle h2) => !(h1 == h2);
        public static bool operator ==(PaletteHandle h1, PaletteHandle h2) => h1.Equals(h2);
        /// <summary>
        /// Pattern test first, then number comparison, so a boxed IntPtr with the same value is not
        /// equal.
        /// </summary>
        public override bool Equals(object obj) => obj is PaletteHandle o && this.handle == o.handle;

        public override int GetHashCode() => handle.GetHashCode();

        public System.IntPtr ToIntPtr() => this.handle;
    }
}

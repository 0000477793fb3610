/*
 * Wraps a context handle value as a typed IntPtr with value equality, and unlike most handle
 * structs here it has no DebuggerDisplay attribute.
 */
using App.Reflection;

namespace Handles
{
    /// <summary>
    /// Wrapper for HANDLE struct
    /// </summary>
    internal struct ContextHandle : INativeHandle
    {
        System.IntPtr handle;

        public ContextHandle(System.IntPtr h) => handle = h;

        [System.Runtime.CompilerServices.SpecialName]
        public static ContextHandle Zero() => new ContextHandle(System.IntPtr.Zero);

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsZero() => this.handle == System.IntPtr.Zero;

        public static explicit operator System.IntPtr(ContextHandle h) => h.handle;

        public static implicit operator ContextHandle(System.IntPtr h) => new ContextHandle(h);

        /// <summary>
        /// Defined through ==, which calls Equals(object), so !=, == and Equals agree for any pair
        /// of ContextHandle values.
        /// </summary>
        public static bool operator !=(ContextHandle h1, ContextHandle h2) => !(h1 == h2);
        public static bool operator ==(ContextHandle h1, ContextHandle h2) => h1.Equals(h2);
        public override bool Equals(object obj) => obj is ContextHandle o && this.handle == o.handle;

        /// <summary>
        /// Taken from the IntPtr alone, matching Equals, so equal handles hash alike in
        /// dictionaries and sets.
        /// </summary>
        public override int GetHashCode() => handle.GetHashCode();

        public System.IntPtr ToIntPtr() => this.handle;
    }
}

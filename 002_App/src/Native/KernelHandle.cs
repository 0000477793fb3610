/*
 * Wraps a kernel handle value as a struct around one IntPtr, giving it its own type with a zero
 * test and value equality.
 */
using App.Reflection;

namespace Native
{
    /// <summary>
    /// Wrapper for HANDLE struct
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{handle}")]
    internal struct KernelHandle : IHandleCheck, INativeHandle
    {
        System.IntPtr handle;

        public KernelHandle(System.IntPtr h) => handle = h;

        [System.Runtime.CompilerServices.SpecialName]
        public static KernelHandle Zero() => new KernelHandle(System.IntPtr.Zero);

        /// <summary>
        /// Checks only for IntPtr.Zero; a -1 value counts as non-zero.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public bool IsZero() => this.handle == System.IntPtr.Zero;

        public static explicit operator System.IntPtr(KernelHandle h) => h.handle;

        public static implicit operator KernelHandle(System.IntPtr h) => new KernelHandle(h);

        /// <summary>
        /// Built on ==, which calls Equals, so both operators and Equals agree.
        /// </summary>
        public static bool operator !=(KernelHandle h1, KernelHandle h2) => !(h1 == h2);
        public static bool operator ==(KernelHandle h1, KernelHandle h2) => h1.Equals(h2);
        public override bool Equals(object obj) => obj is KernelHandle o && this.handle == o.handle;

        /// <summary>
        /// Hash of the stored IntPtr, consistent with Equals.
        /// </summary>
        public override int GetHashCode() => handle.GetHashCode();

        public System.IntPtr ToIntPtr() => this.handle;
    }
}

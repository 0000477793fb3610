/*
 * Wraps a bitmap handle value, in the Native namespace, as a struct around one IntPtr with value
 * equality and a zero test.
 */
using App.Reflection;

namespace Native
{
    /// <summary>
    /// Wrapper for HANDLE struct
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{handle}")]
    internal struct BitmapHandle : IHandleCheck, INativeHandle
    {
        /// <summary>
        /// Only state; default(BitmapHandle) is zero.
        /// </summary>
        System.IntPtr handle;

        public BitmapHandle(System.IntPtr h) => handle = h;

        [System.Runtime.CompilerServices.SpecialName]
        public static BitmapHandle Zero() => new BitmapHandle(System.IntPtr.Zero);

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsZero() => this.handle == System.IntPtr.Zero;

        public static explicit operator System.IntPtr(BitmapHandle h) => h.handle;

        public static implicit operator BitmapHandle(System.IntPtr h) => new BitmapHandle(h);

        public static bool operator !=(BitmapHandle h1, BitmapHandle h2) => !(h1 == h2);
        public static bool operator ==(BitmapHandle h1, BitmapHandle h2) => h1.Equals(h2);
        /// <summary>
        /// A boxed BitmapHandle with the same number matches; an IntPtr or a handle of another type
        /// does not.
        /// </summary>
        public override bool Equals(object obj) => obj is BitmapHandle o && this.handle == o.handle;

        /// <summary>
        /// Hash taken from the IntPtr, consistent with Equals.
        /// </summary>
        public override int GetHashCode() => handle.GetHashCode();

        public System.IntPtr ToIntPtr() => this.handle;
    }
}

/*
 * Wraps a mutex handle value in a struct around one IntPtr, with conversions to and from IntPtr,
 * value equality and a zero test.
 */
using App.Reflection;

namespace Native
{
    /// <summary>
    /// Wrapper for HANDLE struct
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{handle}")]
    internal struct MutexHandle : IHandleCheck, INativeHandle
    {
        System.IntPtr handle;

        /// <summary>
        /// Stores the number as given.
        /// </summary>
        public MutexHandle(System.IntPtr h) => handle = h;

        [System.Runtime.CompilerServices.SpecialName]
        public static MutexHandle Zero() => new MutexHandle(System.IntPtr.Zero);

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsZero() => this.handle == System.IntPtr.Zero;

        /// <summary>
        /// Explicit, so the raw number comes out only through a cast or ToIntPtr.
        /// </summary>
        public static explicit operator System.IntPtr(MutexHandle h) => h.handle;

        public static implicit operator MutexHandle(System.IntPtr h) => new MutexHandle(h);

        public static bool operator !=(MutexHandle h1, MutexHandle h2) => !(h1 == h2);
        public static bool operator ==(MutexHandle h1, MutexHandle h2) => h1.Equals(h2);
        /// <summary>
        /// A boxed MutexHandle with an equal number matches; null gives false.
        /// </summary>
        public override bool Equals(object obj) => obj is MutexHandle o && this.handle == o.handle;

        public override int GetHashCode() => handle.GetHashCode();

        public System.IntPtr ToIntPtr() => this.handle;
    }
}

/*
 * Wraps a thread handle value in a struct around one IntPtr, giving it a type of its own with
 * value equality and conversions.
 */
using App.Reflection;

namespace Handles
{
    /// <summary>
    /// Wrapper for HANDLE struct
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{handle}")]
    internal struct ThreadHandle : IHandleCarrier, INativeHandle
    {
        System.IntPtr handle;

        /// <summary>
        /// Stores the number unchanged; nothing is checked.
        /// </summary>
        public ThreadHandle(System.IntPtr h) => handle = h;

        [System.Runtime.CompilerServices.SpecialName]
        public static ThreadHandle Zero() => new ThreadHandle(System.IntPtr.Zero);

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsZero() => this.handle == System.IntPtr.Zero;

        public static explicit operator System.IntPtr(ThreadHandle h) => h.handle;

        public static implicit operator ThreadHandle(System.IntPtr h) => new ThreadHandle(h);

        public static bool operator !=(ThreadHandle h1, ThreadHandle h2) => !(h1 == h2);
        public static bool operator ==(ThreadHandle h1, ThreadHandle h2) => h1.Equals(h2);
        /// <summary>
        /// Equal only to a boxed ThreadHandle with the same number; a ProcessHandle with that
        /// number gives false.
        /// </summary>
        public override bool Equals(object obj) => obj is ThreadHandle o && this.handle == o.handle;

        /// <summary>
        /// Same hash as the IntPtr, consistent with Equals.
        /// </summary>
        public override int GetHashCode() => handle.GetHashCode();

        public System.IntPtr ToIntPtr() => this.handle;
    }
}

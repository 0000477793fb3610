/*
 * Wraps a semaphore handle value in a struct around one IntPtr, with conversions, value equality
 * and a zero test.
 */
using App.Reflection;

namespace Native
{
    /// <summary>
    /// Wrapper for HANDLE struct
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{handle}")]
    internal struct SemaphoreHandle : IHandleCheck, INativeHandle
    {
        System.IntPtr handle;

        public SemaphoreHandle(System.IntPtr h) => handle = h;

        [System.Runtime.CompilerServices.SpecialName]
        public static SemaphoreHandle Zero() => new SemaphoreHandle(System.IntPtr.Zero);

        /// <summary>
        /// True only when the stored number is IntPtr.Zero, as from Zero() or
        /// default(SemaphoreHandle).
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public bool IsZero() => this.handle == System.IntPtr.Zero;

        public static explicit operator System.IntPtr(SemaphoreHandle h) => h.handle;

        public static implicit operator SemaphoreHandle(System.IntPtr h) => new SemaphoreHandle(h);

        public static bool operator !=(SemaphoreHandle h1, SemaphoreHandle h2) => !(h1 == h2);
        public static bool operator ==(SemaphoreHandle h1, SemaphoreHandle h2) => h1.Equals(h2);
        /// <summary>
        /// Matches another SemaphoreHandle with the same number; a MutexHandle holding it still
        /// gives false.
        /// </summary>
        public override bool Equals(object obj) => obj is SemaphoreHandle o && this.handle == o.handle;

        /// <summary>
        /// Hash of the stored IntPtr, consistent with Equals.
        /// </summary>
        public override int GetHashCode() => handle.GetHashCode();

        public System.IntPtr ToIntPtr() => this.handle;
    }
}

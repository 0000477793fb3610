/*
 * Wraps a pipe handle value in a struct around one IntPtr, with a zero test, value equality and
 * conversions to and from IntPtr.
 */
using App.Reflection;

namespace Handles
{
    /// <summary>
    /// Wrapper for HANDLE struct
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{handle}")]
    internal struct PipeHandle : IHandleCheck, INativeHandle
    {
        System.IntPtr handle;

        public PipeHandle(System.IntPtr h) => handle = h;

        [System.Runtime.CompilerServices.SpecialName]
        public static PipeHandle Zero() => new PipeHandle(System.IntPtr.Zero);

        /// <summary>
        /// Checks for zero only; other sentinel values such as -1 are not treated as empty here.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public bool IsZero() => this.handle == System.IntPtr.Zero;

        public static explicit operator System.IntPtr(PipeHandle h) => h.handle;

        public static implicit operator PipeHandle(System.IntPtr h) => new PipeHandle(h);

        public static bool operator !=(PipeHandle h1, PipeHandle h2) => !(h1 == h2);
        public static bool operator ==(PipeHandle h1, PipeHandle h2) => h1.Equals(h2);
        public override bool Equals(object obj) => obj is PipeHandle o && this.handle == o.handle;

        /// <summary>
        /// Hash of the stored IntPtr, so it stays in step with Equals.
        /// </summary>
        public override int GetHashCode() => handle.GetHashCode();

        public System.IntPtr ToIntPtr() => this.handle;
    }
}

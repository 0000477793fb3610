/*
 * Wraps a job handle value as a struct around one IntPtr, giving it value equality, a zero test
 * and conversions to and from IntPtr.
 */
using App.Reflection;

namespace Handles
{
    /// <summary>
    /// Wrapper for HANDLE struct
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{handle}")]
    internal struct JobHandle : IHandleCarrier, INativeHandle
    {
        /// <summary>
        /// The whole state; default(JobHandle) holds zero, so IsZero is true for an unassigned
        /// field or array element.
        /// </summary>
        System.IntPtr handle;

        public JobHandle(System.IntPtr h) => handle = h;

        [System.Runtime.CompilerServices.SpecialName]
        public static JobHandle Zero() => new JobHandle(System.IntPtr.Zero);

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsZero() => this.handle == System.IntPtr.Zero;

        public static explicit operator System.IntPtr(JobHandle h) => h.handle;

        public static implicit operator JobHandle(System.IntPtr h) => new JobHandle(h);

        public static bool operator !=(JobHandle h1, JobHandle h2) => !(h1 == h2);
        public static bool operator ==(JobHandle h1, JobHandle h2) => h1.Equals(h2);
        /// <summary>
        /// Compares stored numbers, so JobHandle 0x10 equals another JobHandle 0x10 and differs
        /// from 0x11.
        /// </summary>
        public override bool Equals(object obj) => obj is JobHandle o && this.handle == o.handle;

        public override int GetHashCode() => handle.GetHashCode();

        public System.IntPtr ToIntPtr() => this.handle;
    }
}

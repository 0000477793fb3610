/*
 * Wraps an object handle value in a struct around one IntPtr with equality, hashing and a zero
 * test on that value.
 */
using App.Reflection;

namespace Handles
{
    /// <summary>
    /// Wrapper for HANDLE struct
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{handle}")]
    internal struct ObjectHandle : IHandleCarrier, INativeHandle
    {
        System.IntPtr handle;

        public ObjectHandle(System.IntPtr h) => handle = h;

        [System.Runtime.CompilerServices.SpecialName]
        public static ObjectHandle Zero() => new ObjectHandle(System.IntPtr.Zero);

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsZero() => this.handle == System.IntPtr.Zero;

        public static explicit operator System.IntPtr(ObjectHandle h) => h.handle;

        /// <summary>
        /// Implicit, so assigning an IntPtr returned by native code to an ObjectHandle variable
        /// needs no cast.
        /// </summary>
        public static implicit operator ObjectHandle(System.IntPtr h) => new ObjectHandle(h);

        public static bool operator !=(ObjectHandle h1, ObjectHandle h2) => !(h1 == h2);
        public static bool operator ==(ObjectHandle h1, ObjectHandle h2) => h1.Equals(h2);
        /// <summary>
        /// Equal only to another ObjectHandle holding the same number; null or any other type gives
        /// false.
        /// </summary>
        public override bool Equals(object obj) => obj is ObjectHandle o && this.handle == o.handle;

        public override int GetHashCode() => handle.GetHashCode();

        public System.IntPtr ToIntPtr() => this.handle;
    }
}

/*
 * Wraps a service handle value as a typed struct around one IntPtr, with value equality and a zero
 * test.
 */
using App.Reflection;

namespace Handles
{
    /// <summary>
    /// Wrapper for HANDLE struct
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{handle}")]
    internal struct ServiceHandle : IHandleProvider, INativeHandle
    {
        System.IntPtr handle;

        public ServiceHandle(System.IntPtr h) => handle = h;

        [System.Runtime.CompilerServices.SpecialName]
        public static ServiceHandle Zero() => new ServiceHandle(System.IntPtr.Zero);

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsZero() => this.handle == System.IntPtr.Zero;

        public static explicit operator System.IntPtr(ServiceHandle h) => h.handle;

        /// <summary>
        /// Implicit from IntPtr, so zero converts without complaint and is caught only by IsZero.
        /// </summary>
        public static implicit operator ServiceHandle(System.IntPtr h) => new ServiceHandle(h);

        public static bool operator !=(ServiceHandle h1, ServiceHandle h2) => !(h1 == h2);
        public static bool operator ==(ServiceHandle h1, ServiceHandle h2) => h1.Equals(h2);
        /// <summary>
        /// Two ServiceHandle values compare equal exactly when their stored numbers match.
        /// </summary>
        public override bool Equals(object obj) => obj is ServiceHandle o && this.handle == o.handle;

        public override int GetHashCode() => handle.GetHashCode();

        /// <summary>
        /// Returns the same number as the explicit IntPtr cast.
        /// </summary>
        public System.IntPtr ToIntPtr() => this.handle;
    }
}

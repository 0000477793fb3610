/*
 * Wraps a certificate handle value in a distinct struct whose zero test, equality and hash all
 * read the single stored IntPtr.
 */
using App.Reflection;

namespace Handles
{
    /// <summary>
    /// Wrapper for HANDLE struct
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{handle}")]
    internal struct CertificateHandle : INativeHandle
    {
        /// <summary>
        /// Set only by the constructor; default(CertificateHandle) already holds zero, the same
        /// value Zero() builds, so both compare equal.
        /// </summary>
        System.IntPtr handle;

        public CertificateHandle(System.IntPtr h) => handle = h;

        [System.Runtime.CompilerServices.SpecialName]
        public static CertificateHandle Zero() => new CertificateHandle(System.IntPtr.Zero);

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsZero() => this.handle == System.IntPtr.Zero;

        /// <summary>
        /// Explicit, so taking the raw pointer out needs a visible cast, while the conversion in
        /// from IntPtr is implicit.
        /// </summary>
        public static explicit operator System.IntPtr(CertificateHandle h) => h.handle;

        public static implicit operator CertificateHandle(System.IntPtr h) => new CertificateHandle(h);

        public static bool operator !=(CertificateHandle h1, CertificateHandle h2) => !(h1 == h2);
        public static bool operator ==(CertificateHandle h1, CertificateHandle h2) => h1.Equals(h2);
        public override bool Equals(object obj) => obj is CertificateHandle o && this.handle == o.handle;

        public override int GetHashCode() => handle.GetHashCode();

        public System.IntPtr ToIntPtr() => this.handle;
    }
}

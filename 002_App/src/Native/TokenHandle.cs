/*
 * Wraps a token handle value in the Native namespace as a struct around one IntPtr, with value
 * equality and a zero test.
 */
using App.Reflection;

namespace Native
{
    /// <summary>
    /// Wrapper for HANDLE struct
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{handle}")]
    internal struct TokenHandle : IHandleProvider, INativeHandle
    {
        /// <summary>
        /// Only state; default(TokenHandle) holds zero.
        /// </summary>
        System.IntPtr handle;

        public TokenHandle(System.IntPtr h) => handle = h;

        [System.Runtime.CompilerServices.SpecialName]
        public static TokenHandle Zero() => new TokenHandle(System.IntPtr.Zero);

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsZero() => this.handle == System.IntPtr.Zero;

        public static explicit operator System.IntPtr(TokenHandle h) => h.handle;

        /// <summary>
        /// Implicit, so any IntPtr assigns without a cast.
        /// </summary>
        public static implicit operator TokenHandle(System.IntPtr h) => new TokenHandle(h);

        public static bool operator !=(TokenHandle h1, TokenHandle h2) => !(h1 == h2);
        public static bool operator ==(TokenHandle h1, TokenHandle h2) => h1.Equals(h2);
        /// <summary>
        /// A boxed TokenHandle with the same number matches; null and other types give false.
        /// </summary>
        public override bool Equals(object obj) => obj is TokenHandle o && this.handle == o.handle;

        /// <summary>
        /// Hash of the IntPtr, in step with Equals.
        /// </summary>
        public override int GetHashCode() => handle.GetHashCode();

        public System.IntPtr ToIntPtr() => this.handle;
    }
}

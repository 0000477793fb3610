/*
 * Gives brush handle values a struct type of their own around one IntPtr, so a BrushHandle cannot
 * be handed to a parameter of another handle type without an explicit cast to IntPtr in between.
 */
using App.Reflection;

namespace Handles
{
    /// <summary>
    /// Wrapper for HANDLE struct
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{handle}")]
    internal struct BrushHandle : INativeHandle
    {
        System.IntPtr handle;

        public BrushHandle(System.IntPtr h) => handle = h;

        [System.Runtime.CompilerServices.SpecialName]
        public static BrushHandle Zero() => new BrushHandle(System.IntPtr.Zero);

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsZero() => this.handle == System.IntPtr.Zero;

        public static explicit operator System.IntPtr(BrushHandle h) => h.handle;

        /// <summary>
        /// Implicit, so any IntPtr becomes a BrushHandle without a cast; IntPtr.Zero gives a value
        /// for which IsZero returns true.
        /// </summary>
        public static implicit operator BrushHandle(System.IntPtr h) => new BrushHandle(h);

        public static bool operator !=(BrushHandle h1, BrushHandle h2) => !(h1 == h2);
        public static bool operator ==(BrushHandle h1, BrushHandle h2) => h1.Equals(h2);
        public override bool Equals(object obj) => obj is BrushHandle o && this.handle == o.handle;

        public override int GetHashCode() => handle.GetHashCode();

        public System.IntPtr ToIntPtr() => this.handle;
    }
}

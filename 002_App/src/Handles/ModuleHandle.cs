using App.Reflection;

namespace Handles
{
    /// <summary>
    /// Wrapper for HANDLE struct
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{handle}")]
    internal struct ModuleHandle : IHandleProvider, INativeHandle
    {
        /// <summary>
        /// System.ModuleHandle shares this name. A file that imports both System and Handles must
        /// qualify every use, or the reference is ambiguous.
        /// </summary>
        System.IntPtr handle;

        public ModuleHandle(System.IntPtr h) => handle = h;

        [System.Runtime.CompilerServices.SpecialName]
        public static ModuleHandle Zero() => new ModuleHandle(System.IntPtr.Zero);

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsZero() => this.handle == System.IntPtr.Zero;

        public static explicit operator System.IntPtr(ModuleHandle h) => h.handle;

        public static implicit operator ModuleHandle(System.IntPtr h) => new ModuleHandle(h);

        public static bool operator !=(ModuleHandle h1, ModuleHandle h2) => !(h1 == h2);
        public static bool operator ==(ModuleHandle h1, ModuleHandle h2) => h1.Equals(h2);
        /// <summary>
        /// Equality and the hash both come from the raw value alone.
        /// </summary>
        public override bool Equals(object obj) => obj is ModuleHandle o && this.handle == o.handle;

        public override int GetHashCode() => handle.GetHashCode();

        public System.IntPtr ToIntPtr() => this.handle;
    }
}

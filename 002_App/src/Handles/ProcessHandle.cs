/*
 * Wraps a process handle value and can be built straight from a System.Diagnostics.Process through
 * its Handle property.
 */
using App.Reflection;

namespace Handles
{
    /// <summary>
    /// Wrapper for HANDLE struct
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{handle}")]
    internal struct ProcessHandle : IHandleBase, IHandleCarrier, INativeHandle
    {
        System.IntPtr handle;

        public ProcessHandle(System.IntPtr h) => handle = h;

        [System.Runtime.CompilerServices.SpecialName]
        public static ProcessHandle Zero() => new ProcessHandle(System.IntPtr.Zero);

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsZero() => this.handle == System.IntPtr.Zero;

        public static explicit operator System.IntPtr(ProcessHandle h) => h.handle;

        public static implicit operator ProcessHandle(System.IntPtr h) => new ProcessHandle(h);

        /// <summary>
        /// A null Process throws NullReferenceException here; the number stays meaningful only
        /// while that Process object keeps its handle open, since disposing it closes the handle.
        /// </summary>
        public static implicit operator ProcessHandle(System.Diagnostics.Process h) => new ProcessHandle(h.Handle);

        public static bool operator !=(ProcessHandle h1, ProcessHandle h2) => !(h1 == h2);
        public static bool operator ==(ProcessHandle h1, ProcessHandle h2) => h1.Equals(h2);
        /// <summary>
        /// Compares the stored numbers, not the processes they refer to.
        /// </summary>
        public override bool Equals(object obj) => obj is ProcessHandle o && this.handle == o.handle;

        public override int GetHashCode() => handle.GetHashCode();

        public System.IntPtr ToIntPtr() => this.handle;
    }
}

/*
 * Wraps an event handle value in a struct whose only state is one IntPtr, with conversions,
 * equality and a zero test built on it.
 */
using App.Reflection;

namespace Handles
{
    /// <summary>
    /// Wrapper for HANDLE struct
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{handle}")]
    internal struct EventHandle : IHandleCarrier, INativeHandle
    {
        System.IntPtr handle;

        /// <summary>
        /// Accepts any value unchanged, zero included; nothing is checked here.
        /// </summary>
        public EventHandle(System.IntPtr h) => handle = h;

        [System.Runtime.CompilerServices.SpecialName]
        public static EventHandle Zero() => new EventHandle(System.IntPtr.Zero);

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsZero() => this.handle == System.IntPtr.Zero;

        public static explicit operator System.IntPtr(EventHandle h) => h.handle;

        public static implicit operator EventHandle(System.IntPtr h) => new EventHandle(h);

        public static bool operator !=(EventHandle h1, EventHandle h2) => !(h1 == h2);
        public static bool operator ==(EventHandle h1, EventHandle h2) => h1.Equals(h2);
        /// <summary>
        /// Only another EventHandle with the same value matches; a boxed IntPtr holding the same
        /// number gives false because the type test fails first.
        /// </summary>
        public override bool Equals(object obj) => obj is EventHandle o && this.handle == o.handle;
        public override int GetHashCode() => handle.GetHashCode();

        public System.IntPtr ToIntPtr() => this.handle;
    }
}

/*
 * Wraps a generic native handle value, adding InvalidHandle (-1) as a second sentinel beside zero
 * and a conversion from SafeFileHandle.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.Win32.SafeHandles;
using App.Reflection;

namespace Handles
{
    /// <summary>
    /// Wrapper for HANDLE struct
    /// </summary>
    [DebuggerDisplay("{handle}")]
    internal struct NativeHandle : IHandleCarrier, INativeHandle
    {
        IntPtr handle;

        public NativeHandle(IntPtr h) => handle = h;

        /// <summary>
        /// new IntPtr(-1) sign-extends, so every bit is set on both 32-bit and 64-bit processes.
        /// </summary>
        public static readonly NativeHandle InvalidHandle = (NativeHandle)(new IntPtr(-1));

        [SpecialName]
        public static NativeHandle Zero() => new NativeHandle(IntPtr.Zero);
        [SpecialName]
        public bool IsInvalid() => (NativeHandle)this.handle == NativeHandle.InvalidHandle;
        [SpecialName]
        public bool IsZero() => this.handle == IntPtr.Zero;

        public static explicit operator IntPtr(NativeHandle h) => h.handle;
        public static implicit operator NativeHandle(IntPtr h) => new NativeHandle(h);

        /// <summary>
        /// A null SafeFileHandle becomes zero; otherwise DangerousGetHandle reads the raw number,
        /// and nothing here keeps that handle open, so the number goes stale once it is closed.
        /// </summary>
        public static implicit operator NativeHandle(SafeFileHandle h) => new NativeHandle(h != null ? h.DangerousGetHandle() : IntPtr.Zero);

        public static bool operator !=(NativeHandle h1, NativeHandle h2) => !(h1 == h2);
        public static bool operator ==(NativeHandle h1, NativeHandle h2) => h1.Equals(h2);
        public override bool Equals(object obj) => obj is NativeHandle o ? this.handle == o.handle : false;
        public override int GetHashCode() => handle.GetHashCode();
        public IntPtr ToIntPtr() => this.handle;
    }
}

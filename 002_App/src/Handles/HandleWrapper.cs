/*
 * Wraps a raw native pointer in a small value type that converts implicitly from IntPtr and
 * explicitly back, treats the zero pointer as invalid, and compares by pointer value.
 */
using App.Reflection;
using Microsoft.Win32.SafeHandles;
using System;
using System.Diagnostics;
using System.Runtime.ConstrainedExecution;
using System.Runtime.CompilerServices;
using System.Security;

namespace Handles
{
    [DebuggerDisplay("{handle}")]
    internal struct HandleWrapper : INativeHandle
    {
        private IntPtr handle;

        public HandleWrapper(IntPtr handle)
            => this.handle = handle;

        /// <summary>
        /// Empty handle.
        /// </summary>
        public static HandleWrapper CreateInvalid => new HandleWrapper(IntPtr.Zero);

        /// <summary>
        /// Whether handle is empty.
        /// </summary>
        public bool IsInvalid => handle == default;

        public static explicit operator IntPtr(HandleWrapper handle)
            => handle.handle;

        public static implicit operator HandleWrapper(IntPtr handle)
            => new HandleWrapper(handle);

        /// <summary>
        /// Copies the pointer returned by DangerousGetHandle; the wrapper keeps only that value,
        /// not the object it came from.
        /// </summary>
        public static implicit operator HandleWrapper(FspFileSystemSafeHandle handle)
            => new HandleWrapper(handle.DangerousGetHandle());

        public static bool operator !=(HandleWrapper left, HandleWrapper right)
            => !(left == right);

        public static bool operator ==(HandleWrapper left, HandleWrapper right)
            => left.Equals(right);

        /// <summary>
        /// Equal only when the other object is also a HandleWrapper with the same pointer; == and
        /// != route here, so each comparison boxes the right operand.
        /// </summary>
        public override bool Equals(object obj)
            => obj is HandleWrapper other && this.handle == other.handle;

        public override int GetHashCode()
            => handle.GetHashCode();

        public IntPtr GetHandle() => handle;

    }
}

/*
 * Wraps a raw native-sized integer in a value type so a handle stays distinct from plain integers
 * and compares and hashes by its value. Any nint converts in implicitly, but getting the raw value
 * back takes an explicit cast or ToIntPtr.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32.SafeHandles;
using App.Reflection;

namespace Native
{
    [DebuggerDisplay("{handle}")]
    internal struct NativeHandle : IHandleValue, INativeHandle
    {
        /// <summary>
        /// This is the only state, so default(NativeHandle) holds zero and IsZero returns true for
        /// it.
        /// </summary>
        private nint handle;

        public NativeHandle(nint value)
        {
            this.handle = value;
        }

        /// <summary>
        /// Get {IntPtr.Zero} handle.
        /// </summary>
        public static NativeHandle Zero()
        {
            return new NativeHandle(System.IntPtr.Zero);
        }

        /// <summary>
        /// Check whether it is a {IntPtr.Zero}.
        /// </summary>
        /// <returns>True if this is a {IntPtr.Zero}.</returns>
        public bool IsZero()
        {
            return this.handle == System.IntPtr.Zero;
        }

        public static explicit operator nint(NativeHandle value)
        {
            return value.handle;
        }

        public static implicit operator NativeHandle(nint value)
        {
            return new NativeHandle(value);
        }

        public override bool Equals(object obj)
        {
            NativeHandle other;

            // Only a boxed NativeHandle can match, so a NativePointer or nint holding the same
            // address returns false.
            if (obj is NativeHandle)
                other = (NativeHandle)obj;
            else
                return false;

            return (System.IntPtr)this.handle == other.handle;
        }

        public override int GetHashCode()
        {
            // The hash comes from the raw value, so handles that Equals treats as equal hash the
            // same.
            return this.handle.GetHashCode();
        }

        public nint ToIntPtr()
        {
            return this.handle;
        }
    }
}

/*
 * Holds a raw native-sized integer as a pointer value, kept apart by type from NativeHandle even
 * though both store the same kind of field. It converts in implicitly from nint, needs an explicit
 * cast or ToIntPtr to convert back, and compares and hashes by the stored address.
 */
using System;
using System.Diagnostics;
using App.Reflection;

namespace Native
{
    [DebuggerDisplay("{handle}")]
    internal struct NativePointer : IHandleValue, INativeHandle
    {
        /// <summary>
        /// Sole field, so a default-initialized NativePointer is zero and IsZero reports true.
        /// </summary>
        private nint handle;

        public NativePointer(nint value) 
        {
            this.handle = value;
        }

        /// <summary>
        /// Get {IntPtr.Zero} handle.
        /// </summary>
        public static NativePointer Zero()
        {
            return new NativePointer(System.IntPtr.Zero);
        }

        /// <summary>
        /// Check whether it is a {IntPtr.Zero}.
        /// </summary>
        /// <returns>True if this is a {IntPtr.Zero}.</returns>
        public bool IsZero()
        {
            return this.handle == System.IntPtr.Zero;
        }

        public static explicit operator nint(NativePointer value)
        {
            return value.handle;
        }

        public static implicit operator NativePointer(nint value)
        {
            return new NativePointer(value);
        }

        public override bool Equals(object obj)
        {
            NativePointer other;

            // Equality requires the other object to be a boxed NativePointer, so a NativeHandle
            // with the same value still compares unequal.
            if (obj is NativePointer)
                other = (NativePointer)obj;
            else
                return false;

            return (System.IntPtr)this.handle == other.handle;
        }

        public override int GetHashCode()
        {
            // The hash follows the stored address, which keeps it consistent with Equals.
            return this.handle.GetHashCode();
        }

        public nint ToIntPtr()
        {
            return this.handle;
        }
    }
}

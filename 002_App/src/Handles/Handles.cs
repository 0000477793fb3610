/*
 * Defines several value types that each wrap one native pointer, so connection, session,
 * temporary, shared and plain handle values have separate types the compiler keeps apart. Each
 * type converts implicitly from IntPtr and explicitly back, treats the zero pointer as invalid,
 * and compares by pointer value within its own type only. Connection and session handles can also
 * be built from AnyHandle. The types hold no other state and release nothing.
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
    internal struct ConnectionHandle : IHandleOwner, IHandleCheck, INativeHandle
    {
        /// <summary>
        /// The only state; a default ConnectionHandle holds zero, so it reads as invalid and equals
        /// CreateInvalid.
        /// </summary>
        private IntPtr handle;

        public ConnectionHandle(IntPtr handle)
            => this.handle = handle;

        /// <summary>
        /// Empty handle.
        /// </summary>
        public static ConnectionHandle CreateInvalid => new ConnectionHandle(IntPtr.Zero);

        /// <summary>
        /// Whether handle is empty.
        /// </summary>
        public bool IsInvalid => handle == default;

        /// <summary>
        /// Getting the raw pointer back needs an explicit cast, while wrapping one is implicit, so
        /// any IntPtr, zero included, silently becomes a ConnectionHandle.
        /// </summary>
        public static explicit operator IntPtr(ConnectionHandle handle)
            => handle.handle;

        public static implicit operator ConnectionHandle(IntPtr handle)
            => new ConnectionHandle(handle);

        /// <summary>
        /// Relies on AnyHandle's own cast to IntPtr; only the pointer value is carried over.
        /// </summary>
        public static implicit operator ConnectionHandle(AnyHandle handle)
            => new ConnectionHandle((IntPtr)handle);

        public static bool operator !=(ConnectionHandle left, ConnectionHandle right)
            => !(left == right);

        public static bool operator ==(ConnectionHandle left, ConnectionHandle right)
            => left.Equals(right);

        /// <summary>
        /// The type check comes first, so a SessionHandle holding the same pointer never equals
        /// this ConnectionHandle; because == calls this override, the right operand is boxed on
        /// each comparison.
        /// </summary>
        public override bool Equals(object obj)
            => obj is ConnectionHandle other && this.handle == other.handle;

        /// <summary>
        /// Hashes only the pointer, matching Equals, so equal handles land in the same bucket of a
        /// dictionary or set.
        /// </summary>
        public override int GetHashCode()
            => handle.GetHashCode();

        public IntPtr GetHandle() => handle;

    }

    /// <summary>
    /// Same layout and rules as ConnectionHandle, yet the two never compare equal even when holding
    /// the same pointer.
    /// </summary>
    [DebuggerDisplay("{handle}")]
    internal struct SessionHandle : IHandleOwner, IHandleCheck, INativeHandle
    {
        private IntPtr handle;

        public SessionHandle(IntPtr handle)
            => this.handle = handle;

        /// <summary>
        /// Empty handle.
        /// </summary>
        public static SessionHandle CreateInvalid => new SessionHandle(IntPtr.Zero);

        /// <summary>
        /// Whether handle is empty.
        /// </summary>
        public bool IsInvalid => handle == default;

        public static explicit operator IntPtr(SessionHandle handle) 
            => handle.handle;

        public static implicit operator SessionHandle(IntPtr handle)
            => new SessionHandle(handle);

        /// <summary>
        /// Like the ConnectionHandle conversion, copies the pointer out of AnyHandle through its
        /// IntPtr cast.
        /// </summary>
        public static implicit operator SessionHandle(AnyHandle handle) 
            => new SessionHandle((IntPtr)handle);

        public static bool operator !=(SessionHandle left, SessionHandle right)
            => !(left == right);

        public static bool operator ==(SessionHandle left, SessionHandle right)
            => left.Equals(right);

        public override bool Equals(object obj) 
            => obj is SessionHandle other && this.handle == other.handle;
        
        public override int GetHashCode() 
            => handle.GetHashCode();

        public IntPtr GetHandle() => handle;

    }

    /// <summary>
    /// Unlike the connection and session handles, has no conversion from AnyHandle; it is made only
    /// from an IntPtr, directly, implicitly or through CreateInvalid.
    /// </summary>
    internal struct TempHandle : IHandleOwner, IHandleCheck, INativeHandle
    {
        private IntPtr handle;

        public TempHandle(IntPtr handle)
            => this.handle = handle;

        /// <summary>
        /// Empty handle.
        /// </summary>
        public static TempHandle CreateInvalid => new TempHandle(IntPtr.Zero);

        /// <summary>
        /// Whether handle is empty.
        /// </summary>
        public bool IsInvalid => handle == default;

        public static explicit operator IntPtr(TempHandle handle)
            => handle.handle;

        public static implicit operator TempHandle(IntPtr handle)
            => new TempHandle(handle);

        public static bool operator !=(TempHandle left, TempHandle right)
            => !(left == right);

        public static bool operator ==(TempHandle left, TempHandle right)
            => left.Equals(right);

        public override bool Equals(object obj)
            => obj is TempHandle other && this.handle == other.handle;

        public override int GetHashCode()
            => handle.GetHashCode();

        public IntPtr GetHandle() => handle;

    }

    /// <summary>
    /// Also converts only from IntPtr; zero marks it invalid.
    /// </summary>
    [DebuggerDisplay("{handle}")]
    internal struct SharedHandle : IHandleOwner, IHandleCheck, INativeHandle
    {
        private IntPtr handle;

        public SharedHandle(IntPtr handle)
            => this.handle = handle;

        /// <summary>
        /// Empty handle.
        /// </summary>
        public static SharedHandle CreateInvalid => new SharedHandle(IntPtr.Zero);

        /// <summary>
        /// Whether handle is empty.
        /// </summary>
        public bool IsInvalid => handle == default;

        public static explicit operator IntPtr(SharedHandle handle)
            => handle.handle;

        public static implicit operator SharedHandle(IntPtr handle)
            => new SharedHandle(handle);

        public static bool operator !=(SharedHandle left, SharedHandle right)
            => !(left == right);

        public static bool operator ==(SharedHandle left, SharedHandle right)
            => left.Equals(right);

        public override bool Equals(object obj)
            => obj is SharedHandle other && this.handle == other.handle;

        public override int GetHashCode()
            => handle.GetHashCode();

        public IntPtr GetHandle() => handle;

    }
}

namespace Handles
{
    /// <summary>
    /// Implements only INativeHandle, not IHandleOwner or IHandleCheck, and otherwise follows the
    /// same zero-is-invalid and pointer-equality rules.
    /// </summary>
    [DebuggerDisplay("{handle}")]
    internal struct HandleValue : INativeHandle
    {
        private IntPtr handle;

        public HandleValue(IntPtr handle)
            => this.handle = handle;

        /// <summary>
        /// Built anew on each access; it equals default(HandleValue) and any other zero-valued
        /// HandleValue.
        /// </summary>
        public static HandleValue CreateInvalid => new HandleValue(IntPtr.Zero);
        public static explicit operator IntPtr(HandleValue fsInterface) => fsInterface.handle;
        public bool IsInvalid => handle == default;

        public static implicit operator HandleValue(IntPtr handle)
            => new HandleValue(handle);

        public static bool operator !=(HandleValue left, HandleValue right)
            => !(left == right);

        public static bool operator ==(HandleValue left, HandleValue right)
            => left.Equals(right);

        public override bool Equals(object obj)
            => obj is HandleValue other && this.handle == other.handle;

        public override int GetHashCode()
            => handle.GetHashCode();

        public IntPtr GetHandle()=> handle;
    }
}

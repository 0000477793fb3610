using System;
using System.Runtime.InteropServices;
using NativePointer = Native.NativePointer;

namespace App.Interop
{
    /// <summary>A byte array copied to unmanaged memory for the length of a call.</summary>
    internal sealed class PinnedBuffer : IDisposable
    {
        private IntPtr pointer;
        private readonly int size;

        public PinnedBuffer(byte[] data)
        {
            size = data?.Length ?? 0;
            pointer = Marshal.AllocHGlobal(Math.Max(size, 1));
            if (size > 0) Marshal.Copy(data, 0, pointer, size);
        }

        public int GetSize() => size;

        public static explicit operator NativePointer(PinnedBuffer buffer) => new NativePointer(buffer.pointer);

        public void Dispose()
        {
            if (pointer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pointer);
                pointer = IntPtr.Zero;
            }
        }
    }
}

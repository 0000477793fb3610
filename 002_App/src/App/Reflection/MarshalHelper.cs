using System;
using System.Runtime.InteropServices;

namespace App.Reflection
{
    /// <summary>Copies structures to unmanaged memory.</summary>
    internal static class MarshalHelper
    {
        public static IntPtr ToPointer<T>(T value, Func<int, IntPtr> allocate, out int size, int offset) where T : struct
        {
            size = Marshal.SizeOf<T>();
            IntPtr pointer = allocate(size + offset);
            Marshal.StructureToPtr(value, pointer + offset, false);
            return pointer;
        }

        public static IntPtr Pin<T>(T[] values, Func<int, IntPtr> allocate, out int size, int offset) where T : struct
        {
            int itemSize = Marshal.SizeOf<T>();
            size = itemSize * values.Length;
            IntPtr pointer = allocate(size + offset);
            for (int i = 0; i < values.Length; i++)
            {
                Marshal.StructureToPtr(values[i], pointer + offset + i * itemSize, false);
            }
            return pointer;
        }
    }
}

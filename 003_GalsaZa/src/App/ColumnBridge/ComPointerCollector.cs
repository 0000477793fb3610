using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace App.ColumnBridge
{
    /// <summary>
    /// Collects the counted COM pointers of one operation and releases them on Dispose, last
    /// registered first.
    /// </summary>
    internal sealed class ComPointerCollector : IDisposable
    {
        private readonly Stack<nint> pointers = new Stack<nint>();

        public void Add(nint pointer)
        {
            if (pointer != IntPtr.Zero)
            {
                pointers.Push(pointer);
            }
        }

        public void Dispose()
        {
            while (pointers.Count > 0)
            {
                Marshal.Release(pointers.Pop());
            }
        }
    }
}

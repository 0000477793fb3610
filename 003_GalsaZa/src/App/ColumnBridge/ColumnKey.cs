using System;
using System.Runtime.InteropServices;

namespace App.ColumnBridge
{
    /// <summary>
    /// A column's property key: format ID and property ID, in the native PROPERTYKEY layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ColumnKey
    {
        public Guid fmtid;
        public uint pid;

        public ColumnKey(Guid fmtid, uint pid)
        {
            this.fmtid = fmtid;
            this.pid = pid;
        }
    }
}

using System;
using System.Runtime.InteropServices;
using GalsaZa.FileSystem.Windows.Rpc.Generated;

namespace App.Storage
{
    internal class NativeProcessInfo : GalsaZa.FileSystem.IProcessInfo
    {
        public NativeProcessInfo(IntPtr processInfo)
        {
            // A zero pointer leaves ProcessId as 0 and ImagePath as null rather than reading
            // unmanaged memory.
            if (processInfo != IntPtr.Zero)
            {
                // Copies the unmanaged structure into managed fields once, so the pointer is not
                // used after construction.
                GalsaZa.FileSystem.Windows.ProcessInfo processInfoStruct = Marshal.PtrToStructure<GalsaZa.FileSystem.Windows.ProcessInfo>(processInfo);
                this.ProcessId = processInfoStruct.ProcessId;
                this.ImagePath = processInfoStruct.ImagePath;
            }
        }

        public uint ProcessId { get; private set; }
        public string ImagePath { get; private set; }
    }
}

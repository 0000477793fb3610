using System;
using System.Runtime.InteropServices;

namespace App.ColumnBridge
{
    internal static class ComInterface
    {
        /// <summary>
        /// Asks a COM object for interface T. The pointers taken go to the collector; null when
        /// the object does not expose T.
        /// </summary>
        public static T Query<T>(object comObject, ComPointerCollector collector)
            where T : class
        {
            nint unknown = Marshal.GetIUnknownForObject(comObject);
            collector.Add(unknown);

            Guid interfaceId = typeof(T).GUID;
            if (Marshal.QueryInterface(unknown, ref interfaceId, out nint pointer) < 0 || pointer == IntPtr.Zero)
            {
                return null;
            }

            collector.Add(pointer);
            return Marshal.GetObjectForIUnknown(pointer) as T;
        }
    }
}

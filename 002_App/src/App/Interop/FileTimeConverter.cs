using System;

namespace App.Interop
{
    /// <summary>Converts times to the Windows file time the placeholder calls take.</summary>
    internal static class FileTimeConverter
    {
        public static long ToFileTime(DateTimeOffset time) => time.ToFileTime();
    }
}

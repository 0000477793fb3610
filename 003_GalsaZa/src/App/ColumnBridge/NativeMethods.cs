using System.Runtime.InteropServices;

namespace App.ColumnBridge
{
    /// <summary>
    /// Native methods.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// The GetWindowThreadProcessId function retrieves the identifier of the thread 
        /// that created the specified window and, optionally, the identifier of the 
        /// process that created the window.
        /// 
        /// DWORD WINAPI GetWindowThreadProcessId(
        ///   _In_      HWND hWnd,
        ///   _Out_opt_  LPDWORD lpdwProcessId
        /// );
        /// 
        /// </summary>
        [DllImport("user32.dll", SetLastError = false)]
        public static extern uint GetWindowThreadProcessId(System.IntPtr hWnd, out uint lpdwProcessId);

        /// <summary>
        /// The FindWindow function retrieves a handle to the top-level window whose class name and window name match the specified strings.
        /// This function does not search child windows. This function does not perform a case-sensitive search.
        /// </summary>
        /// <param name="lpClassName">
        /// Pointer to a null-terminated string that specifies the class name or a 
        /// class atom created by a previous call to the RegisterClass or 
        /// RegisterClassEx function. 
        /// </param>
        /// <param name="lpWindowName">Pointer to a null-terminated string that specifies the window name (the window's title).</param>
        /// <returns>
        /// If the function succeeds, the return value is the handle 
        /// to the window that has the specified class name and window name.
        /// If the function fails, the return value is nullptr. 
        /// </returns>
        [DllImport("user32.dll", SetLastError = false, CharSet = CharSet.Unicode)]
        public static extern System.IntPtr FindWindow(string lpClassName, string lpWindowName);
    }
}

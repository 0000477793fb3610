// Stand-in for the Windows error model (HRESULT and Win32 last-error) that the engine reads from
// the Windows API wrappers. The README names this stand-in.
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace WindowsApi
{
    /// <summary>An HRESULT: negative values are failures.</summary>
    internal struct ErrorInfo
    {
        private readonly int value;

        private ErrorInfo(int value) => this.value = value;

        /// <summary>E_NOTIMPL-like "invalid function" (HRESULT_FROM_WIN32(ERROR_INVALID_FUNCTION)).</summary>
        public static readonly ErrorInfo InvalidFunction = (ErrorInfo)unchecked((int)0x80070001);

        public static explicit operator ErrorInfo(int value) => new ErrorInfo(value);

        public bool Succeeded() => value >= 0;

        public bool Failed() => value < 0;

        public bool IsError() => value < 0;

        public int ToHResult() => value;

        public Exception ToException(string message)
            => Failed() ? Marshal.GetExceptionForHR(value) ?? new Win32Exception(value, message) : null;

        public void ThrowIfFailed(string message)
        {
            if (Failed()) throw ToException(message);
        }

        public static void ThrowOnError(int hresult, string message) => ((ErrorInfo)hresult).ThrowIfFailed(message);

        /// <summary>HRESULT_FROM_WIN32.</summary>
        public static ErrorInfo FromWin32(int code) => (ErrorInfo)(code <= 0 ? code : unchecked((int)((code & 0x0000FFFF) | 0x80070000)));

        public override string ToString() => "0x" + value.ToString("X8");
    }

    /// <summary>The last Win32 error of this thread, as the stand-in records it.</summary>
    internal struct Win32Error
    {
        [ThreadStatic] private static int last;

        private readonly int code;

        private Win32Error(int code) => this.code = code;

        internal static void Set(int code)
        {
            last = code;
            Marshal.SetLastPInvokeError(code);
        }

        public static Win32Error GetLastError() => new Win32Error(last);

        public ErrorInfo ToErrorInfo() => ErrorInfo.FromWin32(code);

        public static explicit operator ErrorInfo(Win32Error error) => error.ToErrorInfo();
    }
}

using System;
using System.Runtime.InteropServices;


namespace GalsaZa.FileSystem.Windows.Explorer
{
    /// <summary>
    /// Interface that provides IDSHELLWINDOWSEVENTS COM interface.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch), ComVisible(true), Guid("FE4106E0-399A-11D0-A48C-00A0C90A8F39")]
    public interface IDSHELLWINDOWSEVENTS
    {
        /// <summary>
        /// Event raised when a new WebBrowser window was registered.
        /// </summary>
        /// <param name="lCookie">Cookie of the newly registered window.</param>
        [DispId(200)]
        void WindowRegistered(Int32 lCookie);

        /// <summary>
        /// Event raised when WebBrowser window was unregistered.
        /// </summary>
        /// <param name="lCookie">Cookie of the unregistered window.</param>
        [DispId(201)]
        void WindowRevoked(Int32 lCookie);
    }
}

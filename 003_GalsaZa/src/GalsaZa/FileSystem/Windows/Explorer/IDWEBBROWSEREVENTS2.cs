using System.Runtime.InteropServices;


namespace GalsaZa.FileSystem.Windows.Explorer
{
    /// <summary>
    /// Interface that provides SHDocVw DWebBrowserEvents2 COM interface.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch), ComVisible(true), Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D")]
    public interface IDWEBBROWSEREVENTS2
    {
        /// <summary>
        /// Event raised when the Navigate or Navigate2 method is called to navigate to a destination.
        /// </summary>
        /// <param name="pDisp">Object that evaluates to the top-level or frame WebBrowser object corresponding to the event.</param>
        /// <param name="URL">Requested URL.</param>
        [DispId(252)]
        void NavigateComplete2([MarshalAs(UnmanagedType.IDispatch)]object pDisp, ref object URL);

        /// <summary>
        /// Event raised when the document being navigated to becomes visible and enters the navigation stack.
        /// </summary>
        /// <param name="pDisp">WebBrowser.Application that has generated the event.</param>
        /// <param name="URL">URL of the loaded document.</param>
        [DispId(259)]
        void DocumentComplete([MarshalAs(UnmanagedType.IDispatch)]object pDisp, ref object URL);
    }
}

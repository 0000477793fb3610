using System;
using System.Runtime.InteropServices;
using App.ColumnBridge;

namespace GalsaZa.FileSystem.Windows.Explorer
{
    /// <summary>
    /// Sinks an Explorer window's navigation and document complete events, handing on the
    /// folder's local path.
    /// </summary>
    internal static class WebBrowserEventsRegistration
    {
        public static IDisposable Advise(object window, Action<string> onNavigateComplete2, Action<string> onDocumentComplete)
        {
            return ConnectionPointRegistration.Advise(window, typeof(IDWEBBROWSEREVENTS2).GUID, new Sink(onNavigateComplete2, onDocumentComplete));
        }

        /// <summary>
        /// A file: URL becomes its local path; any other URL, such as a plain folder path, is
        /// handed on as it is.
        /// </summary>
        private static string ToLocalPath(object url)
        {
            string text = url as string;
            return PropertyKeyExtensions.UriToLocalPath(text) ?? text;
        }

        [ComVisible(true)]
        [ClassInterface(ClassInterfaceType.None)]
        internal sealed class Sink : IDWEBBROWSEREVENTS2
        {
            private readonly Action<string> onNavigateComplete2;
            private readonly Action<string> onDocumentComplete;

            public Sink(Action<string> onNavigateComplete2, Action<string> onDocumentComplete)
            {
                this.onNavigateComplete2 = onNavigateComplete2;
                this.onDocumentComplete = onDocumentComplete;
            }

            public void NavigateComplete2(object pDisp, ref object URL) => onNavigateComplete2(ToLocalPath(URL));

            public void DocumentComplete(object pDisp, ref object URL) => onDocumentComplete(ToLocalPath(URL));
        }
    }
}

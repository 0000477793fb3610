using System;
using System.Runtime.InteropServices;

namespace GalsaZa.FileSystem.Windows.Explorer
{
    /// <summary>
    /// Sinks the ShellWindows collection's window registered and revoked events.
    /// </summary>
    internal static class ShellWindowsEventsRegistration
    {
        public static IDisposable Advise(object shellWindows, Action<int> onRegistered, Action<int> onRevoked)
        {
            return ConnectionPointRegistration.Advise(shellWindows, typeof(IDSHELLWINDOWSEVENTS).GUID, new Sink(onRegistered, onRevoked));
        }

        [ComVisible(true)]
        [ClassInterface(ClassInterfaceType.None)]
        internal sealed class Sink : IDSHELLWINDOWSEVENTS
        {
            private readonly Action<int> onRegistered;
            private readonly Action<int> onRevoked;

            public Sink(Action<int> onRegistered, Action<int> onRevoked)
            {
                this.onRegistered = onRegistered;
                this.onRevoked = onRevoked;
            }

            public void WindowRegistered(int lCookie) => onRegistered(lCookie);

            public void WindowRevoked(int lCookie) => onRevoked(lCookie);
        }
    }
}

using System;
using System.Runtime.InteropServices.ComTypes;

namespace GalsaZa.FileSystem.Windows.Explorer
{
    /// <summary>
    /// A sink connected to a COM object's connection point for one events interface; Dispose
    /// disconnects it.
    /// </summary>
    internal sealed class ConnectionPointRegistration : IDisposable
    {
        private IConnectionPoint connectionPoint;
        private readonly int cookie;

        private ConnectionPointRegistration(IConnectionPoint connectionPoint, int cookie)
        {
            this.connectionPoint = connectionPoint;
            this.cookie = cookie;
        }

        /// <summary>
        /// Connects the sink, or returns null when the source has no connection points.
        /// </summary>
        public static IDisposable Advise(object source, Guid eventsInterfaceId, object sink)
        {
            if (!(source is IConnectionPointContainer container))
            {
                return null;
            }

            container.FindConnectionPoint(ref eventsInterfaceId, out IConnectionPoint connectionPoint);
            if (connectionPoint == null)
            {
                return null;
            }

            connectionPoint.Advise(sink, out int cookie);
            return new ConnectionPointRegistration(connectionPoint, cookie);
        }

        public void Dispose()
        {
            connectionPoint?.Unadvise(cookie);
            connectionPoint = null;
        }
    }
}

// Stand-in for a Windows Explorer window (shell COM, which this machine lacks). It implements the
// Explorer part's own COM interfaces, so ExplorerWindowAdapter runs unchanged against it under
// Mono, and the window's connection point for browser events, which WindowsExplorer sinks.
// The adapter reads the window's location URL and its document -> folder -> item -> path chain by
// names that are hidden strings (Localization.Messages u, V, v, W, w); their placeholders are those
// member names, so the properties here carry them.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using GalsaZa.FileSystem.Windows.Explorer;
using static App.ColumnBridge.ExplorerWindowAdapter;

namespace Stubs.ExplorerWindow
{
    public sealed class ExplorerWindow : INativeServiceProvider, IConnectionPointContainer
    {
        private readonly ConnectionPoint browserEvents;

        public ExplorerWindow()
        {
            browserEvents = new ConnectionPoint(this, typeof(IDWEBBROWSEREVENTS2).GUID);
        }

        /// <summary>Image of the process hosting the window.</summary>
        public string FullName { get; set; } = @"C:\Windows\explorer.exe";

        /// <summary>The location URL.</summary>
        public string u { get; set; }

        /// <summary>The document shown, whose folder item holds the path.</summary>
        public Document V { get; set; }

        internal ShellBrowser Browser { get; } = new ShellBrowser();

        /// <summary>Goes to a URL and raises the browser events with it, as Explorer does.</summary>
        public void Navigate(string url)
        {
            u = url;
            foreach (IDWEBBROWSEREVENTS2 sink in browserEvents.Sinks)
            {
                object navigated = url;
                sink.NavigateComplete2(this, ref navigated);
                object loaded = url;
                sink.DocumentComplete(this, ref loaded);
            }
        }

        /// <summary>Serves the window's browser; the service id is one of the hidden strings, so any id is served.</summary>
        public int QueryService(ref Guid serviceId, ref Guid interfaceId, out nint result)
        {
            nint unknown = Marshal.GetIUnknownForObject(Browser);
            try
            {
                return Marshal.QueryInterface(unknown, ref interfaceId, out result);
            }
            finally
            {
                Marshal.Release(unknown);
            }
        }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            if (riid != browserEvents.InterfaceId)
            {
                // CONNECT_E_NOCONNECTION
                throw new COMException(null, unchecked((int)0x80040200));
            }

            ppCP = browserEvents;
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) => throw new NotImplementedException();
    }

    public sealed class Document
    {
        public Folder v { get; set; }
    }

    public sealed class Folder
    {
        public FolderItem W { get; set; }
    }

    public sealed class FolderItem
    {
        public string w { get; set; }
    }

    internal sealed class ConnectionPoint : IConnectionPoint
    {
        private readonly IConnectionPointContainer container;
        private readonly Dictionary<int, object> sinks = new Dictionary<int, object>();
        private int lastCookie;

        public ConnectionPoint(IConnectionPointContainer container, Guid interfaceId)
        {
            this.container = container;
            InterfaceId = interfaceId;
        }

        public Guid InterfaceId { get; }

        public IEnumerable<object> Sinks => new List<object>(sinks.Values);

        public void GetConnectionInterface(out Guid pIID) => pIID = InterfaceId;

        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) => ppCPC = container;

        public void Advise(object pUnkSink, out int pdwCookie)
        {
            pdwCookie = ++lastCookie;
            sinks.Add(pdwCookie, pUnkSink);
        }

        public void Unadvise(int dwCookie)
        {
            if (!sinks.Remove(dwCookie))
            {
                // CONNECT_E_NOCONNECTION
                throw new COMException(null, unchecked((int)0x80040200));
            }
        }

        public void EnumConnections(out IEnumConnections ppEnum) => throw new NotImplementedException();
    }
}

// Stand-in for an Explorer window's shell browser and its active folder view (shell COM, which
// this machine lacks). The view keeps its visible columns, view mode and sort, and counts its
// refreshes. Members the Explorer part never calls answer E_NOTIMPL.
using System;
using System.Collections.Generic;
using System.Linq;
using App.ColumnBridge;
using GalsaZa.FileSystem.Windows.Explorer;
using static App.ColumnBridge.ExplorerWindowAdapter;

namespace Stubs.ExplorerWindow
{
    internal sealed class ShellBrowser : IFolderCommandNative
    {
        internal const int NotImplemented = unchecked((int)0x80004001);
        internal const int InvalidArgument = unchecked((int)0x80070057);
        internal const int Failed = unchecked((int)0x80004005);

        /// <summary>The active view; null once the folder view is gone.</summary>
        public ShellView View { get; set; } = new ShellView();

        public int QueryActiveShellView(out IShellView shellView)
        {
            shellView = View;
            return View == null ? Failed : 0;
        }

        public int GetWindow(out nint windowHandle) { windowHandle = IntPtr.Zero; return NotImplemented; }
        public int ContextSensitiveHelp(bool enterMode) => NotImplemented;
        public int InsertMenusSB(nint sharedMenu, nint menuWidths) => NotImplemented;
        public int SetMenuSB(nint sharedMenu, nint menuResources, nint activeObjectWindow) => NotImplemented;
        public int RemoveMenusSB(nint sharedMenu) => NotImplemented;
        public int SetStatusTextSB(string statusText) => NotImplemented;
        public int EnableModelessSB(bool enable) => NotImplemented;
        public int TranslateAcceleratorSB(nint message, ushort commandId) => NotImplemented;
        public int BrowseObject(nint itemIdList, uint flags) => NotImplemented;
        public int GetViewStateStream(uint mode, out nint stream) { stream = IntPtr.Zero; return NotImplemented; }
        public int GetControlWindow(uint controlId, out nint windowHandle) { windowHandle = IntPtr.Zero; return NotImplemented; }
        public int SendControlMsg(uint controlId, uint message, nint wParam, nint lParam, out nint result) { result = IntPtr.Zero; return NotImplemented; }
        public int OnViewWindowActive(IShellView shellView) => NotImplemented;
        public int SetToolbarItems(nint buttons, uint count, uint flags) => NotImplemented;
    }

    internal sealed class ShellView : IShellView, IFolderView2, IFolderView, IColumnCollectionNative
    {
        private const int NotImplemented = ShellBrowser.NotImplemented;
        private const int InvalidArgument = ShellBrowser.InvalidArgument;

        /// <summary>Visible columns, in order: the only columns the adapter asks for.</summary>
        public List<ColumnKey> Columns { get; } = new List<ColumnKey>();

        public uint ViewMode { get; private set; } = (uint)FolderViewMode.Details;

        public SortEntry[] Sort { get; private set; } = new SortEntry[0];

        public int RefreshCount { get; private set; }

        public int Refresh()
        {
            RefreshCount++;
            return 0;
        }

        public int GetCurrentViewMode(out uint viewMode)
        {
            viewMode = ViewMode;
            return 0;
        }

        public int SetCurrentViewMode(uint viewMode)
        {
            // The folder view modes run from icon (1) to content (8).
            if (viewMode < (uint)FolderViewMode.Icon || viewMode > (uint)FolderViewMode.Content)
            {
                return InvalidArgument;
            }

            ViewMode = viewMode;
            return 0;
        }

        public int GetColumnCount(ColumnQueryFlags flags, out uint count)
        {
            count = (uint)Columns.Count;
            return 0;
        }

        public int GetColumns(ColumnQueryFlags flags, ColumnKey[] keys, uint count)
        {
            if (keys == null || count > keys.Length || count > Columns.Count)
            {
                return InvalidArgument;
            }

            Columns.CopyTo(0, keys, 0, (int)count);
            return 0;
        }

        public int SetColumns(ColumnKey[] keys, uint count)
        {
            if (keys == null || count > keys.Length)
            {
                return InvalidArgument;
            }

            Columns.Clear();
            Columns.AddRange(keys.Take((int)count));
            return 0;
        }

        public int GetSortColumnCount(out uint count)
        {
            count = (uint)Sort.Length;
            return 0;
        }

        public int SetSortColumns(SortEntry[] sortColumns, uint count)
        {
            if (sortColumns == null || count > sortColumns.Length)
            {
                return InvalidArgument;
            }

            Sort = sortColumns.Take((int)count).ToArray();
            return 0;
        }

        public int GetSortColumns(SortEntry[] sortColumns, uint count)
        {
            if (sortColumns == null || count > sortColumns.Length || count > Sort.Length)
            {
                return InvalidArgument;
            }

            Array.Copy(Sort, sortColumns, count);
            return 0;
        }

        public int SetColumnInfo(ref ColumnKey key, ref ColumnData info) => NotImplemented;
        public int GetColumnInfo(ref ColumnKey key, out ColumnData info) { info = default; return NotImplemented; }
        public int GetWindow(out nint windowHandle) { windowHandle = IntPtr.Zero; return NotImplemented; }
        public int ContextSensitiveHelp(bool enterMode) => NotImplemented;
        public int TranslateAccelerator(nint message) => NotImplemented;
        public int EnableModeless(bool enable) => NotImplemented;
        public int UIActivate(uint state) => NotImplemented;
        public int CreateViewWindow(IShellView previousView, nint folderSettings, IFolderCommandNative browser, ref NativeRect viewRect, out nint windowHandle) { windowHandle = IntPtr.Zero; return NotImplemented; }
        public int DestroyViewWindow() => NotImplemented;
        public int GetCurrentInfo(nint folderSettings) => NotImplemented;
        public int AddPropertySheetPages(uint reserved, nint addPageCallback, nint parameter) => NotImplemented;
        public int SaveViewState() => NotImplemented;
        public int SelectItem(nint itemIdList, uint flags) => NotImplemented;
        public int GetItemObject(uint item, ref Guid interfaceId, out nint result) { result = IntPtr.Zero; return NotImplemented; }
        public int GetFolder(ref Guid interfaceId, out nint result) { result = IntPtr.Zero; return NotImplemented; }
        public int Item(int index, out nint itemIdList) { itemIdList = IntPtr.Zero; return NotImplemented; }
        public int ItemCount(uint flags, out int count) { count = 0; return NotImplemented; }
        public int Items(uint flags, ref Guid interfaceId, out nint result) { result = IntPtr.Zero; return NotImplemented; }
        public int GetSelectionMarkedItem(out int index) { index = -1; return NotImplemented; }
        public int GetFocusedItem(out int index) { index = -1; return NotImplemented; }
        public int GetItemPosition(nint itemIdList, out NativePoint position) { position = default; return NotImplemented; }
        public int GetSpacing(out NativePoint spacing) { spacing = default; return NotImplemented; }
        public int GetDefaultSpacing(out NativePoint spacing) { spacing = default; return NotImplemented; }
        public int GetAutoArrange() => NotImplemented;
        public int SelectItem(int index, uint flags) => NotImplemented;
        public int SelectAndPositionItems(uint count, nint itemIdLists, nint points, uint flags) => NotImplemented;
        public int SetGroupBy(ref ColumnKey key, bool ascending) => NotImplemented;
        public int GetGroupBy(out ColumnKey key, out bool ascending) { key = default; ascending = true; return NotImplemented; }
        public int SetViewProperty(nint itemIdList, ref ColumnKey key, nint value) => NotImplemented;
        public int GetViewProperty(nint itemIdList, ref ColumnKey key, out nint value) { value = IntPtr.Zero; return NotImplemented; }
        public int SetTileViewProperties(nint itemIdList, string propertyList) => NotImplemented;
        public int SetExtendedTileViewProperties(nint itemIdList, string propertyList) => NotImplemented;
        public int SetText(int textType, string text) => NotImplemented;
        public int SetCurrentFolderFlags(uint mask, uint flags) => NotImplemented;
        public int GetCurrentFolderFlags(out uint flags) { flags = 0; return NotImplemented; }
        public int GetItem(int index, ref Guid interfaceId, out nint result) { result = IntPtr.Zero; return NotImplemented; }
        public int GetVisibleItem(int start, bool previous, out int index) { index = -1; return NotImplemented; }
        public int GetSelectedItem(int start, out int index) { index = -1; return NotImplemented; }
        public int GetSelection(bool noneImpliesFolder, out nint itemArray) { itemArray = IntPtr.Zero; return NotImplemented; }
        public int GetSelectionState(nint itemIdList, out uint flags) { flags = 0; return NotImplemented; }
        public int InvokeVerbOnSelection(string verb) => NotImplemented;
        public int SetViewModeAndIconSize(int viewMode, int imageSize) => NotImplemented;
        public int GetViewModeAndIconSize(out int viewMode, out int imageSize) { viewMode = 0; imageSize = 0; return NotImplemented; }
        public int SetGroupSubsetCount(uint visibleRows) => NotImplemented;
        public int GetGroupSubsetCount(out uint visibleRows) { visibleRows = 0; return NotImplemented; }
        public int SetRedraw(bool redrawOn) => NotImplemented;
        public int IsMoveInSameFolder() => NotImplemented;
        public int DoRename() => NotImplemented;
    }
}

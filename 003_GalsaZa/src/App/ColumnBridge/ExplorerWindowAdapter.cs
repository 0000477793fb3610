/*
 * Drives the folder view of a shell window through COM: it reads the folder path and gets or sets
 * the visible columns, view mode and sort order, and it can refresh the view. Every operation goes
 * through Execute. Execute walks from the late-bound window object to a service provider, then to
 * a browser object and its active shell view. It then queries the interface that the caller's
 * lambda needs. Results come back as ColumnOperationResult values rather than exceptions. A pinned
 * column key is always written as the first column and is hidden again when columns are read back.
 * After Dispose, every operation returns a failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Localization;
using GalsaZa.FileSystem.Windows.Explorer;

namespace App.ColumnBridge;

/// <summary>
/// Wraps one shell window object. After Dispose, Path returns null and each Try method returns a
/// failure before any COM call is made.
/// </summary>
internal class ExplorerWindowAdapter : IExplorerWindow, IDisposable
{
    /// <summary>
    /// Late-bound window object. Path reads it through reflection, and Execute starts its COM query
    /// chain from it.
    /// </summary>
    private readonly object window;
    /// <summary>
    /// Set once by Dispose and never cleared. It is checked at the start of every public member.
    /// </summary>
    private bool disposed;
    /// <summary>
    /// Column key with pid 10. ToColumnKeys puts it at position 0 of every list it builds, and
    /// TryGetColumns leaves it out of the columns it reports.
    /// </summary>
    private static readonly ColumnKey pinnedColumnKey = new(new Guid(Messages.aG()), 10);
    /// <summary>
    /// Service identifier that Execute passes to QueryService to reach the browser object.
    /// </summary>
    private static readonly Guid browserServiceId = new(Messages.ag());
    public ExplorerWindowAdapter(object shellWindow)
    {
        // A null window throws here, so the rest of the class can assume the window is non-null.
        window = shellWindow ?? throw new ArgumentNullException(Messages.U());
    }

    public string Path
    {
        // Two routes are tried. First a location URL, converted to a local path. If that
        // conversion gives null or empty, a nested chain of four late-bound properties is followed
        // instead. GetProperty turns any failing step into null, so this getter returns null
        // rather than throwing.
        get
        {
            if (disposed)
            {
                return null;
            }

            string locationUrl = GetProperty(window, Messages.u()) as string;
            // A missing or non-string property gives null here. The result then depends on how
            // UriToLocalPath handles null; only a non-empty result is returned.
            string path = PropertyKeyExtensions.UriToLocalPath(locationUrl);
            if (!string.IsNullOrEmpty(path))
            {
                return path;
            }

            // Each step of the fallback chain needs the object from the step before it. A null at
            // any level skips to the final return null.
            object document = GetProperty(window, Messages.V());
            if (document != null)
            {
                object folder = GetProperty(document, Messages.v());
                if (folder != null)
                {
                    object folderItem = GetProperty(folder, Messages.W());
                    if (folderItem != null)
                    {
                        path = GetProperty(folderItem, Messages.w()) as string;
                        if (!string.IsNullOrEmpty(path))
                        {
                            return path;
                        }
                    }
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Replaces the visible columns with the pinned key followed by the visible, convertible input
    /// columns, in input order with duplicates removed.
    /// </summary>
    public ColumnOperationResult TrySetColumns(IEnumerable<ColumnListItem> columns)
    {
        if (disposed)
        {
            return ColumnOperationResult.Failure(Messages.X());
        }

        if (columns == null)
        {
            return ColumnOperationResult.Failure(Messages.x());
        }

        // The lambda runs inside Execute, so any exception it throws is turned into an Error
        // result that carries the second message argument.
        return Execute<IColumnCollectionNative>((columnManager, collector) =>
        {
            List<ColumnKey> keys = ToColumnKeys(columns);
            if (keys.Count == 0)
            {
                return ColumnOperationResult.Failure(Messages.au());
            }

            // A negative value is a failing HRESULT. It is formatted into the failure message so
            // the native error code is kept.
            int result = columnManager.SetColumns(keys.ToArray(), (uint)keys.Count);
            if (result < 0)
            {
                return ColumnOperationResult.Failure(string.Format(Messages.aV(), result));
            }

            return ColumnOperationResult.Success(Messages.av());
        }, Messages.Y(), Messages.y());
    }

    /// <summary>
    /// Merges the input into the current visible columns rather than replacing them. Columns
    /// already shown keep their order, and new keys are appended.
    /// </summary>
    public ColumnOperationResult TryAddColumns(IEnumerable<ColumnListItem> columns)
    {
        if (disposed)
        {
            return ColumnOperationResult.Failure(Messages.X());
        }

        if (columns == null)
        {
            return ColumnOperationResult.Failure(Messages.x());
        }

        return Execute<IColumnCollectionNative>((columnManager, collector) =>
        {
            // The count is read first so the array passed to GetColumns can be sized to match.
            // With zero visible columns, the merge starts from an empty list.
            int result = columnManager.GetColumnCount(ColumnQueryFlags.Visible, out uint count);
            if (result < 0)
            {
                return ColumnOperationResult.Failure(string.Format(Messages.aW(), result));
            }

            List<ColumnKey> existingKeys = [];
            if (count > 0)
            {
                ColumnKey[] currentKeys = new ColumnKey[count];
                result = columnManager.GetColumns(ColumnQueryFlags.Visible, currentKeys, count);
                if (result < 0)
                {
                    return ColumnOperationResult.Failure(string.Format(Messages.aw(), result));
                }

                // Copies the native result into a list so that new candidates can be appended
                // during the merge.
                existingKeys = [..currentKeys];
            }

            List<ColumnKey> newKeys = ToColumnKeys(columns);
            // Candidates already present on (fmtid, pid) are skipped, so existing columns keep their
            // positions and new ones go at the end. For example, existing [Name, Size] plus new
            // [pinned, Size, Type] gives [Name, Size, pinned, Type] if pinned was absent.
            foreach (ColumnKey candidate in newKeys)
            {
                if (!existingKeys.Any(k => k.fmtid == candidate.fmtid && k.pid == candidate.pid))
                {
                    existingKeys.Add(candidate);
                }
            }

            // The merged list is written back in one call. If SetColumns fails, the view keeps
            // whatever columns it had before.
            result = columnManager.SetColumns(existingKeys.ToArray(), (uint)existingKeys.Count);
            if (result < 0)
            {
                return ColumnOperationResult.Failure(string.Format(Messages.aV(), result));
            }

            return ColumnOperationResult.Success(Messages.aX());
        }, Messages.Y(), Messages.Z());
    }

    /// <summary>
    /// Reports the visible columns except the pinned key. Each item is built with Visible
    /// visibility.
    /// </summary>
    public ColumnOperationResult TryGetColumns(out IReadOnlyCollection<ColumnListItem> columns)
    {
        // The out parameter is assigned before any early return. Lambdas cannot capture out
        // parameters, so the lambda fills this local list and the same list is assigned to columns
        // again after Execute.
        List<ColumnListItem> items = [];
        columns = items;

        if (disposed)
        {
            return ColumnOperationResult.Failure(Messages.X());
        }

        ColumnOperationResult operationResult = Execute<IColumnCollectionNative>((columnManager, collector) =>
        {
            int result = columnManager.GetColumnCount(ColumnQueryFlags.Visible, out uint count);
            if (result < 0)
            {
                return ColumnOperationResult.Failure(string.Format(Messages.aW(), result));
            }

            if (count > 0)
            {
                ColumnKey[] currentKeys = new ColumnKey[count];
                result = columnManager.GetColumns(ColumnQueryFlags.Visible, currentKeys, count);
                if (result < 0)
                {
                    return ColumnOperationResult.Failure(string.Format(Messages.aw(), result));
                }

                // Items added before a later failure stay in the list. On any failure path,
                // though, the list is normally empty, because both native calls come before the
                // loop.
                foreach (ColumnKey key in currentKeys)
                {
                    if (key.fmtid == pinnedColumnKey.fmtid && key.pid == pinnedColumnKey.pid)
                    {
                        continue;
                    }

                    items.Add(PropertyKeyExtensions.ToColumnListItem(key, ColumnVisibility.Visible));
                }
            }

            return ColumnOperationResult.Success(Messages.ax());
        }, Messages.Y(), Messages.z());
        columns = items;
        return operationResult;
    }

    public ColumnOperationResult TrySetViewMode(FolderViewMode viewMode)
    {
        if (disposed)
        {
            return ColumnOperationResult.Failure(Messages.X());
        }

        // Uses the IFolderView interface. The view mode is cast straight to uint, so the enum
        // values must match the native view mode numbers.
        return Execute<IFolderView>((folderView, collector) =>
        {
            int result = folderView.SetCurrentViewMode((uint)viewMode);
            if (result < 0)
            {
                return ColumnOperationResult.Failure(string.Format(Messages.aN(), result));
            }

            return ColumnOperationResult.Success(string.Format(Messages.an(), viewMode));
        }, Messages.aA(), Messages.aa());
    }

    /// <summary>
    /// On failure or after Dispose, viewMode is Details, the default assigned at the start.
    /// </summary>
    public ColumnOperationResult TryGetViewMode(out FolderViewMode viewMode)
    {
        // A local is used because the lambda cannot write the out parameter. Its value is copied
        // to viewMode once Execute returns.
        FolderViewMode currentMode = FolderViewMode.Details;
        viewMode = currentMode;

        if (disposed)
        {
            return ColumnOperationResult.Failure(Messages.X());
        }

        ColumnOperationResult operationResult = Execute<IFolderView>((folderView, collector) =>
        {
            int result = folderView.GetCurrentViewMode(out uint mode);
            if (result < 0)
            {
                return ColumnOperationResult.Failure(string.Format(Messages.aO(), result));
            }

            // The native number is cast without a range check. An unknown value becomes an enum
            // value with no name.
            currentMode = (FolderViewMode)mode;
            return ColumnOperationResult.Success(string.Format(Messages.ao(), currentMode));
        }, Messages.aA(), Messages.aB());
        viewMode = currentMode;
        return operationResult;
    }

    /// <summary>
    /// Sets a single sort column, which replaces the view's current sort with one key and one
    /// direction.
    /// </summary>
    public ColumnOperationResult TrySetSort(ColumnListItem sortBy, bool asc)
    {
        if (disposed)
        {
            return ColumnOperationResult.Failure(Messages.X());
        }

        if (sortBy == null)
        {
            return ColumnOperationResult.Failure(Messages.ab());
        }

        return Execute<IFolderView2>((folderView, collector) =>
        {
            // InvalidOperationException from key conversion is caught here to give a specific
            // failure message. Any other exception reaches Execute's handlers and becomes an Error
            // result instead.
            try
            {
                ColumnKey sortKey = PropertyKeyExtensions.ToPropertyKey(sortBy);
                SortEntry sortEntry = new()
                {
                    Key = sortKey,
                    Direction = asc ? SortDirection.Ascending : SortDirection.Descending,
                };
                SortEntry[] sortColumns = [sortEntry];
                int result = folderView.SetSortColumns(sortColumns, (uint)sortColumns.Length);
                if (result < 0)
                {
                    return ColumnOperationResult.Failure(string.Format(Messages.aP(), result));
                }

                return ColumnOperationResult.Success(Messages.ap() + (asc ? Messages.aq() : Messages.aQ()) + Messages.aR());
            }
            catch (InvalidOperationException ex)
            {
                return ColumnOperationResult.Failure(Messages.ar() + ex.Message);
            }
        }, Messages.aC(), Messages.ac());
    }

    /// <summary>
    /// sortBy and asc report the view's first sort column only; sortBy is null and asc true when
    /// there are no sort columns or the call fails.
    /// </summary>
    public ColumnOperationResult TryGetSort(out ColumnListItem sortBy, out bool asc)
    {
        sortBy = null;
        asc = true;

        if (disposed)
        {
            return ColumnOperationResult.Failure(Messages.X());
        }

        // Locals carry the lambda's results out, because out parameters cannot be captured. They
        // are copied to sortBy and asc only after Execute returns.
        bool ascending = true;
        ColumnListItem sortColumn = null;
        ColumnOperationResult operationResult = Execute<IFolderView2>((folderView, collector) =>
        {
            int result = folderView.GetSortColumnCount(out uint count);
            if (result < 0)
            {
                return ColumnOperationResult.Failure(string.Format(Messages.aS(), result));
            }

            if (count == 0)
            {
                return ColumnOperationResult.Success(Messages.@as());
            }

            // The buffer is sized from the count just read, and the same length is passed as the
            // element count, so the native call cannot write past the array.
            SortEntry[] sortColumns = new SortEntry[count];
            result = folderView.GetSortColumns(sortColumns, (uint)sortColumns.Length);
            if (result < 0)
            {
                return ColumnOperationResult.Failure(string.Format(Messages.aT(), result));
            }

            if (sortColumns.Length == 0)
            {
                return ColumnOperationResult.Success(Messages.aU());
            }

            // Only the first entry is used. For example, with count 2 and the first entry
            // Descending, asc becomes false, while the success message still reports the count of
            // 2.
            ascending = sortColumns[0].Direction == SortDirection.Ascending;
            sortColumn = PropertyKeyExtensions.ToColumnListItem(sortColumns[0].Key);
            return ColumnOperationResult.Success(string.Format(Messages.at(), count, ascending ? Messages.aq() : Messages.aQ()));
        }, Messages.aC(), Messages.aD());
        sortBy = sortColumn;
        asc = ascending;
        return operationResult;
    }

    public ColumnOperationResult TryRefresh()
    {
        if (disposed)
        {
            return ColumnOperationResult.Failure(Messages.X());
        }

        // Requests IShellView itself, which Execute gets by querying the active shell view pointer
        // for its own interface.
        return Execute<IShellView>((shellView, collector) =>
        {
            int result = shellView.Refresh();
            if (result < 0)
            {
                return ColumnOperationResult.Failure(string.Format(Messages.aM(), result));
            }

            return ColumnOperationResult.Success(Messages.am());
        }, Messages.ad(), Messages.aE());
    }

    /// <summary>
    /// Only sets the flag checked by the other members, and a second call returns early. No COM
    /// objects are held between calls, because each Execute call acquires and drops its own.
    /// </summary>
    public void Dispose()
    {
        if (disposed)
        {
            return;
        }

        disposed = true;
    }

    /// <summary>
    /// Shared COM path used by every operation. The window is queried for the service provider,
    /// then the browser object, then the active shell view, and finally TInterface on that view.
    /// Each raw pointer obtained along the way is added to the collector, whose using scope ends
    /// only after the action returns, so the action runs while those pointers are still held. A
    /// failing HRESULT or null pointer at any step returns a Failure. An exception at any step
    /// returns an Error with errorMessage.
    /// </summary>
    private ColumnOperationResult Execute<TInterface>(Func<TInterface, ComPointerCollector, ColumnOperationResult> action, string queryFailedMessage, string errorMessage)
        where TInterface : class
    {
        using ComPointerCollector collector = new();
        try
        {
            INativeServiceProvider serviceProvider = ComInterface.Query<INativeServiceProvider>(window, collector);
            if (serviceProvider == null)
            {
                // ComInterface.Query can return null when the window does not expose the service
                // provider. That case is reported as a failure, not an exception.
                return ColumnOperationResult.Failure(Messages.ae());
            }

            Guid browserInterfaceId = typeof(IFolderCommandNative).GUID;
            Guid serviceId = browserServiceId;

            // Both a negative HRESULT and a zero pointer are treated as failure, because a zero
            // pointer cannot be wrapped in the next step.
            if (serviceProvider.QueryService(ref serviceId, ref browserInterfaceId, out nint browserPointer) < 0 || browserPointer == IntPtr.Zero)
            {
                return ColumnOperationResult.Failure(Messages.aF());
            }

            collector.Add(browserPointer);

            // The pointer is wrapped in a runtime-callable wrapper so the browser's methods can be
            // called through the interface declared below.
            IFolderCommandNative browser = Marshal.GetObjectForIUnknown(browserPointer) as IFolderCommandNative;
            if (browser.QueryActiveShellView(out IShellView shellView) < 0 || shellView == null)
            {
                return ColumnOperationResult.Failure(Messages.af());
            }
            nint shellViewPointer = IntPtr.Zero;
            try
            {
                // The view is converted back to a raw pointer because Marshal.QueryInterface works
                // on pointers. That pointer is also added to the collector.
                shellViewPointer = Marshal.GetIUnknownForObject(shellView);
                collector.Add(shellViewPointer);

                // TInterface's Guid attribute supplies the interface id. This is why the where
                // constraint requires a class and each interface type used here carries its own
                // Guid.
                Guid interfaceId = typeof(TInterface).GUID;
                if (Marshal.QueryInterface(shellViewPointer, ref interfaceId, out nint interfacePointer) < 0 || interfacePointer == IntPtr.Zero)
                {
                    return ColumnOperationResult.Failure(queryFailedMessage);
                }

                collector.Add(interfacePointer);

                // The as cast gives null if the wrapper does not implement TInterface. That is
                // reported with the same message as a failed QueryInterface.
                TInterface comObject = Marshal.GetObjectForIUnknown(interfacePointer) as TInterface;
                if (comObject == null)
                {
                    return ColumnOperationResult.Failure(queryFailedMessage);
                }

                return action(comObject, collector);
            }
            catch (Exception ex)
            {
                return ColumnOperationResult.Error(ex, errorMessage);
            }
        }
        catch (Exception ex)
        {
            return ColumnOperationResult.Error(ex, errorMessage);
        }
    }

    /// <summary>
    /// Builds the key list sent to SetColumns. Null items and items that are not Visible are
    /// filtered out, and an item whose conversion throws InvalidOperationException is skipped
    /// silently, so bad input never fails the whole call.
    /// </summary>
    private List<ColumnKey> ToColumnKeys(IEnumerable<ColumnListItem> columns)
    {
        List<ColumnKey> keys = [pinnedColumnKey];
        foreach (ColumnListItem item in columns.Where(k => k?.Visibility == ColumnVisibility.Visible))
        {
            try
            {
                keys.Add(PropertyKeyExtensions.ToPropertyKey(item));
            }
            catch (InvalidOperationException)
            {
            }
        }

        // Removes duplicates on (fmtid, pid) and keeps the first one seen, so the pinned key keeps
        // position 0. Input order is otherwise preserved. For example, [pinned, A, B, A] becomes
        // [pinned, A, B].
        return keys.GroupBy(k => new { k.fmtid, k.pid }).Select(k => k.First()).ToList();
    }

    /// <summary>
    /// Reads a property by name through late binding. A null target, a missing member or any
    /// exception from the call gives null, which lets Path chain lookups without guards.
    /// </summary>
    private static object GetProperty(object target, string propertyName)
    {
        try
        {
            return target?.GetType().InvokeMember(propertyName, BindingFlags.GetProperty, null, target, null);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// COM interface declarations. With InterfaceIsIUnknown, the order of the members sets their
    /// vtable slots, so adding, removing or reordering a member changes which native method each
    /// call reaches. PreserveSig makes every method return its HRESULT as an int instead of
    /// throwing.
    /// </summary>
    [ComImport]
    [Guid("6d5140c1-7436-11ce-8034-00aa006009fa")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface INativeServiceProvider
    {
        [PreserveSig]
        int QueryService([In] ref Guid serviceId, [In] ref Guid interfaceId, out nint result);
    }

    [ComImport]
    [Guid("000214E3-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellView
    {
        [PreserveSig]
        int GetWindow(out nint windowHandle);

        [PreserveSig]
        int ContextSensitiveHelp(bool enterMode);

        [PreserveSig]
        int TranslateAccelerator(nint message);

        [PreserveSig]
        int EnableModeless(bool enable);

        [PreserveSig]
        int UIActivate(uint state);

        /// <summary>
        /// Called by TryRefresh. All other members are declared only to keep the slots in order.
        /// </summary>
        [PreserveSig]
        int Refresh();

        /// <summary>
        /// Takes IFolderCommandNative as a parameter, so both interfaces refer to each other.
        /// </summary>
        [PreserveSig]
        int CreateViewWindow(IShellView previousView, nint folderSettings, IFolderCommandNative browser, ref NativeRect viewRect, out nint windowHandle);

        [PreserveSig]
        int DestroyViewWindow();

        [PreserveSig]
        int GetCurrentInfo(nint folderSettings);

        [PreserveSig]
        int AddPropertySheetPages(uint reserved, nint addPageCallback, nint parameter);

        [PreserveSig]
        int SaveViewState();

        [PreserveSig]
        int SelectItem(nint itemIdList, uint flags);

        [PreserveSig]
        int GetItemObject(uint item, ref Guid interfaceId, out nint result);
    }

    /// <summary>
    /// Repeats IFolderView's members first, in the same order, so that its later slots line up.
    /// IFolderView must not be used as a base here, because an inherited interface does not
    /// contribute vtable slots in this style of declaration.
    /// </summary>
    [ComImport]
    [Guid("1AF3A467-214F-4298-908E-06B03E0B39F9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFolderView2
    {
        [PreserveSig]
        int GetCurrentViewMode(out uint viewMode);

        [PreserveSig]
        int SetCurrentViewMode(uint viewMode);

        [PreserveSig]
        int GetFolder(ref Guid interfaceId, out nint result);

        [PreserveSig]
        int Item(int index, out nint itemIdList);

        [PreserveSig]
        int ItemCount(uint flags, out int count);

        [PreserveSig]
        int Items(uint flags, ref Guid interfaceId, out nint result);

        [PreserveSig]
        int GetSelectionMarkedItem(out int index);

        [PreserveSig]
        int GetFocusedItem(out int index);

        [PreserveSig]
        int GetItemPosition(nint itemIdList, out NativePoint position);

        [PreserveSig]
        int GetSpacing(out NativePoint spacing);

        [PreserveSig]
        int GetDefaultSpacing(out NativePoint spacing);

        [PreserveSig]
        int GetAutoArrange();

        [PreserveSig]
        int SelectItem(int index, uint flags);

        [PreserveSig]
        int SelectAndPositionItems(uint count, nint itemIdLists, nint points, uint flags);

        [PreserveSig]
        int SetGroupBy(ref ColumnKey key, bool ascending);

        [PreserveSig]
        int GetGroupBy(out ColumnKey key, out bool ascending);

        [PreserveSig]
        int SetViewProperty(nint itemIdList, ref ColumnKey key, nint value);

        [PreserveSig]
        int GetViewProperty(nint itemIdList, ref ColumnKey key, out nint value);

        [PreserveSig]
        int SetTileViewProperties(nint itemIdList, [MarshalAs(UnmanagedType.LPWStr)] string propertyList);

        [PreserveSig]
        int SetExtendedTileViewProperties(nint itemIdList, [MarshalAs(UnmanagedType.LPWStr)] string propertyList);

        [PreserveSig]
        int SetText(int textType, [MarshalAs(UnmanagedType.LPWStr)] string text);

        [PreserveSig]
        int SetCurrentFolderFlags(uint mask, uint flags);

        [PreserveSig]
        int GetCurrentFolderFlags(out uint flags);

        [PreserveSig]
        int GetSortColumnCount(out uint count);

        /// <summary>
        /// SizeParamIndex 1 makes the marshaler use the count argument as the array length.
        /// </summary>
        [PreserveSig]
        int SetSortColumns([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] SortEntry[] sortColumns, uint count);

        /// <summary>
        /// Out marshaling copies the filled entries back into the caller's array. TryGetSort passes
        /// an array already sized to the count.
        /// </summary>
        [PreserveSig]
        int GetSortColumns([Out] [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] SortEntry[] sortColumns, uint count);

        [PreserveSig]
        int GetItem(int index, ref Guid interfaceId, out nint result);

        [PreserveSig]
        int GetVisibleItem(int start, bool previous, out int index);

        [PreserveSig]
        int GetSelectedItem(int start, out int index);

        [PreserveSig]
        int GetSelection(bool noneImpliesFolder, out nint itemArray);

        [PreserveSig]
        int GetSelectionState(nint itemIdList, out uint flags);

        [PreserveSig]
        int InvokeVerbOnSelection([MarshalAs(UnmanagedType.LPWStr)] string verb);

        [PreserveSig]
        int SetViewModeAndIconSize(int viewMode, int imageSize);

        [PreserveSig]
        int GetViewModeAndIconSize(out int viewMode, out int imageSize);

        [PreserveSig]
        int SetGroupSubsetCount(uint visibleRows);

        [PreserveSig]
        int GetGroupSubsetCount(out uint visibleRows);

        [PreserveSig]
        int SetRedraw(bool redrawOn);

        [PreserveSig]
        int IsMoveInSameFolder();

        [PreserveSig]
        int DoRename();
    }

    /// <summary>
    /// Sequential value layout for native point arguments. Field order must stay X then Y.
    /// </summary>
    public struct NativePoint
    {
        public int X;
        public int Y;
    }

    /// <summary>
    /// Stored as an int inside SortEntry. -1 means descending and 1 means ascending.
    /// </summary>
    public enum SortDirection : int
    {
        Descending = -1,
        Ascending = 1,
    }

    [ComImport]
    [Guid("D8EC27BB-3F3B-4042-B10A-4ACFD924D453")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IColumnCollectionNative
    {
        [PreserveSig]
        int SetColumnInfo(ref ColumnKey key, ref ColumnData info);

        [PreserveSig]
        int GetColumnInfo(ref ColumnKey key, out ColumnData info);

        [PreserveSig]
        int GetColumnCount(ColumnQueryFlags flags, out uint count);

        /// <summary>
        /// SizeParamIndex 2 points at the count argument, so the array must be at least that long.
        /// </summary>
        [PreserveSig]
        int GetColumns(ColumnQueryFlags flags, [Out] [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] ColumnKey[] keys, uint count);

        /// <summary>
        /// No SizeParamIndex is given, so the whole array is marshaled. Callers pass the array's
        /// own length as count.
        /// </summary>
        [PreserveSig]
        int SetColumns([MarshalAs(UnmanagedType.LPArray)] ColumnKey[] keys, uint count);
    }

    [ComImport]
    [Guid("000214E2-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFolderCommandNative
    {
        [PreserveSig]
        int GetWindow(out nint windowHandle);

        [PreserveSig]
        int ContextSensitiveHelp([In] bool enterMode);

        [PreserveSig]
        int InsertMenusSB(nint sharedMenu, nint menuWidths);

        [PreserveSig]
        int SetMenuSB(nint sharedMenu, nint menuResources, nint activeObjectWindow);

        [PreserveSig]
        int RemoveMenusSB(nint sharedMenu);

        [PreserveSig]
        int SetStatusTextSB([MarshalAs(UnmanagedType.LPWStr)] string statusText);

        [PreserveSig]
        int EnableModelessSB(bool enable);

        [PreserveSig]
        int TranslateAcceleratorSB(nint message, ushort commandId);

        [PreserveSig]
        int BrowseObject(nint itemIdList, uint flags);

        [PreserveSig]
        int GetViewStateStream(uint mode, out nint stream);

        [PreserveSig]
        int GetControlWindow(uint controlId, out nint windowHandle);

        [PreserveSig]
        int SendControlMsg(uint controlId, uint message, nint wParam, nint lParam, out nint result);

        /// <summary>
        /// Returns the active view as a wrapped IShellView, which Execute then converts back to a
        /// raw pointer for QueryInterface.
        /// </summary>
        [PreserveSig]
        int QueryActiveShellView(out IShellView shellView);

        [PreserveSig]
        int OnViewWindowActive(IShellView shellView);

        [PreserveSig]
        int SetToolbarItems(nint buttons, uint count, uint flags);
    }

    /// <summary>
    /// Used by the view-mode operations. TrySetSort and TryGetSort use IFolderView2 instead,
    /// because the sort methods are declared only there.
    /// </summary>
    [ComImport]
    [Guid("cde725b0-ccc9-4519-917e-325d72fab4ce")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFolderView
    {
        [PreserveSig]
        int GetCurrentViewMode(out uint viewMode);

        [PreserveSig]
        int SetCurrentViewMode(uint viewMode);

        [PreserveSig]
        int GetFolder(ref Guid interfaceId, out nint result);

        [PreserveSig]
        int Item(int index, out nint itemIdList);

        [PreserveSig]
        int ItemCount(uint flags, out int count);

        [PreserveSig]
        int Items(uint flags, ref Guid interfaceId, out nint result);

        [PreserveSig]
        int GetSelectionMarkedItem(out int index);

        [PreserveSig]
        int GetFocusedItem(out int index);

        [PreserveSig]
        int GetItemPosition(nint itemIdList, out NativePoint position);

        [PreserveSig]
        int GetSpacing(out NativePoint spacing);

        [PreserveSig]
        int GetDefaultSpacing(out NativePoint spacing);

        [PreserveSig]
        int GetAutoArrange();

        [PreserveSig]
        int SelectItem(int index, uint flags);

        [PreserveSig]
        int SelectAndPositionItems(uint count, nint itemIdLists, nint points, uint flags);
    }

    /// <summary>
    /// Sequential layout with four ints in Left, Top, Right, Bottom order, passed by reference to
    /// CreateViewWindow.
    /// </summary>
    public struct NativeRect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    /// <summary>
    /// Passed as a uint. TryAddColumns and TryGetColumns only ever pass Visible.
    /// </summary>
    public enum ColumnQueryFlags : uint
    {
        All = 1,
        Visible = 2,
    }

    /// <summary>
    /// Mirrors the native sort entry layout: a column key followed by an int direction. Reordering
    /// the fields would corrupt the data marshaled by the sort calls.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SortEntry
    {
        public ColumnKey Key;
        public SortDirection Direction;
    }

    /// <summary>
    /// Unicode layout with Name stored inline as a fixed buffer of 80 UTF-16 characters. Longer
    /// names are cut off when marshaled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ColumnData
    {
        public uint Size;
        public uint Mask;
        public uint State;
        public uint Width;
        public uint DefaultWidth;
        public uint IdealWidth;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string Name;
    }
}

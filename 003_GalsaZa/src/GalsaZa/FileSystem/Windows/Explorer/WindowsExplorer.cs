using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using GalsaZa.FileSystem.Windows;
using App.ColumnBridge;
namespace GalsaZa.FileSystem.Windows.Explorer
{
    /// <summary>
    /// Provides information about open Windows Explorer file listings.
    /// </summary>
    public sealed class WindowsExplorer : IDisposable
    {
        /// <summary>
        /// Occurs when a user navigates to a folder. This event may occur during IExplorerService.Listing event.
        /// </summary>
        public event EventHandler<string> FolderNavigation;

        /// <summary>
        /// Occurs when a folder is being listed.
        /// </summary>
        public event EventHandler<string> FolderListing;

        private readonly ILogger logger;
        private readonly string watchPath;
        private Task pollingTask;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        /// <summary>
        /// Gets Windows Explorer windows displaying folders from the specified root.
        /// </summary>
        /// <param name="rootPath">Root path to filter by.</param>
        /// <returns>Collection of <see cref="IExplorerWindow"/> entries.</returns>
        public IExplorerWindow[] GetExplorerWindows(string rootPath)
        {
            if (string.IsNullOrWhiteSpace(rootPath))
            {
                throw new ArgumentNullException(nameof(rootPath));
            }

            var shell = GetShell();
            return EnumerateWindows(shell)
                .Where(w => IsExplorerWindow(w))
                .Select(w => new ExplorerWindowAdapter(w))
                .Where(x => IsPathWithinRoot(x.Path, rootPath))
                .ToArray();
        }

        /// <summary>
        /// Gets Windows Explorer windows displaying folders from the current virtual drive root.
        /// </summary>
        /// <returns>Collection of <see cref="IExplorerWindow"/> entries.</returns>
        public IExplorerWindow[] GetExplorerWindows() => GetExplorerWindows(watchPath);

        private readonly List<IDisposable> shellWindowConnections = new List<IDisposable>();
        private readonly List<IDisposable> webBrowserConnections = new List<IDisposable>();
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        private readonly SemaphoreSlim registrationLock = new SemaphoreSlim(1, 1);
        private bool disposed = false;
        private HashSet<int> openProcessIds = new HashSet<int>();

        /// <summary>
        /// Initializes new instance of <see cref="WindowsExplorer"/> class.
        /// </summary>
        /// <param name="watchPath">Path to the virtual drive root folder. When working with multiple virtual drives specify the most nested virtual folder to avoid extra work.</param>
        /// <param name="logger">Logger to log any activity to.</param>
        public WindowsExplorer(string watchPath, ILogger logger)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // Trailing backslashes are trimmed so the root compares the same whether or not the
            // caller ends it with a separator; a drive root like "C:\" keeps its separator, as "C:"
            // alone would mean the drive's current folder.
            this.watchPath = (watchPath ?? throw new ArgumentNullException(nameof(watchPath))).TrimEnd('\\');
            if (this.watchPath.EndsWith(":"))
                this.watchPath += "\\";

            InitializePolling();
        }

        /// <summary>
        /// Initializes the polling-based monitoring system.
        /// </summary>
        private void InitializePolling()
        {
            try
            {
                RegisterToEvents("Initializing Windows Explorer polling monitoring...");
                // Registration runs synchronously first so windows already open are watched before
                // the first 20-second poll tick.
                pollingTask = Task.Run(() => StartPollingAsync(cts.Token), cts.Token);
            }
            catch (Exception ex)
            {
                logger.LogError($"Failed to initialize Windows Explorer polling: {ex.Message}");
            }
        }

        /// <summary>
        /// Browser connections are released before the ShellWindows connection; both lists are
        /// emptied even if a Dispose call throws.
        /// </summary>
        private void DisposeRegistrations()
        {
            foreach (var registration in webBrowserConnections)
            {
                SafeDispose(registration);
            }
            webBrowserConnections.Clear();

            foreach (var registration in shellWindowConnections)
            {
                SafeDispose(registration);
            }
            shellWindowConnections.Clear();
        }

        /// <summary>
        /// Registers to shell and file manager events.
        /// </summary>
        /// <param name="reason">Current reason.</param>
        private void RegisterToEvents(string reason)
        {
            // Wait for the semaphore to allow this thread to enter.
            registrationLock.Wait(cts.Token);
            // The outer try exists only so the semaphore is released on every path, including the
            // early return after disposal.
            try
            {
                try
                {
                    // Checked inside the lock so a registration that was waiting while Dispose ran
                    // does not resubscribe after cleanup.
                    if (disposed)
                    {
                        return;
                    }

                    logger.LogDebug($"Registering to events [{reason}]...");

                    // Unsubscribe from previous connections.
                    DisposeRegistrations();

                    var shell = GetShell();

                    // Existing windows are connected before subscribing to new-window events, all
                    // under the same lock.
                    RegisterAlreadyOpenWindows(shell);

                    // Subscribe to ShellWindows events.
                    var registration = ShellWindowsEventsRegistration.Advise(shell, OnWindowRegistered, OnWindowRevoked);
                    if (registration != null)
                    {
                        shellWindowConnections.Add(registration);
                    }

                    logger.LogDebug("Registration to events completed.");
                }
                catch (OperationCanceledException)
                {
                    // Cancellation during shutdown is expected and should not be surfaced as an error.
                }
                catch (Exception ex)
                {
                    // Log error but don't throw to avoid crashing the application.
                    logger.LogError($"Register or re-register to Explorer events failed. {ex.Message}");
                }
            }
            finally
            {
                try
                {
                    registrationLock.Release();
                }
                catch
                {
                    // Semaphore might be already disposed during shutdown.
                }
            }
        }

        /// <summary>
        /// Polling task that continuously monitors for changes in open Explorer windows.
        /// </summary>
        private async Task StartPollingAsync(CancellationToken cancellationToken)
        {
            // The baseline set is taken before the loop, so the first change is only detected
            // after a full delay has passed.
            openProcessIds = GetCurrentExplorerProcessIds(cancellationToken);
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    await Task.Delay(20000, cancellationToken);
                    var currentProcessIds = GetCurrentExplorerProcessIds(cancellationToken);
                    // An empty set means enumeration failed, was cancelled or found nothing; it is
                    // skipped instead of stored, so one bad poll does not force a re-registration
                    // on the next tick.
                    if (currentProcessIds.Count == 0)
                    {
                        continue;
                    }

                    // A changed set of file-manager process IDs means windows or the desktop host
                    // restarted, so every connection is rebuilt.
                    if (!openProcessIds.SetEquals(currentProcessIds))
                    {
                        openProcessIds = currentProcessIds;
                        RegisterToEvents("Explorer processes changed");
                    }
                }
                catch (OperationCanceledException)
                {
                    // Expected when shutting down - don't propagate
                    return;
                }
                catch (Exception ex)
                {
                    logger.LogError($"Explorer windows polling failed. {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Re-registers to events shortly after a new window was opened.
        /// </summary>
        private async Task DelayedRegisterAsync()
        {
            try
            {
                // The short delay gives a newly opened window time to become reachable before the
                // full set is rebuilt.
                await Task.Delay(120, cts.Token).ConfigureAwait(false);
                RegisterToEvents("New window opened");
            }
            catch (OperationCanceledException)
            {
                // Expected when shutting down - don't propagate
            }
        }

        /// <summary>
        /// A failure while enumerating, or cancellation, yields an empty set, which the polling
        /// loop ignores.
        /// </summary>
        private static HashSet<int> GetCurrentExplorerProcessIds(CancellationToken cancellationToken)
        {
            var processIds = new HashSet<int>();
            try
            {
                var shell = GetShell();
                if (cancellationToken.IsCancellationRequested)
                {
                    return new HashSet<int>();
                }

                foreach (var window in EnumerateWindows(shell))
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return new HashSet<int>();
                    }

                    if (!IsExplorerWindow(window))
                    {
                        continue;
                    }

                    int processId = TryGetProcessId(window);
                    if (processId > 0)
                    {
                        processIds.Add(processId);
                    }
                }
            }
            catch
            {
                // A partial set would be taken for a change of processes.
                return new HashSet<int>();
            }

            if (cancellationToken.IsCancellationRequested)
            {
                return new HashSet<int>();
            }

            // The desktop host process is added even when no folder windows are open, so its
            // restart also changes the set.
            int desktopProcessId = TryGetDesktopProcessId();
            if (desktopProcessId > 0)
            {
                processIds.Add(desktopProcessId);
            }

            return processIds;
        }

        private static int TryGetDesktopProcessId()
        {
            var desktopWindow = FindWindow("Progman", null);
            if (desktopWindow == IntPtr.Zero)
            {
                return 0;
            }

            GetWindowThreadProcessId(desktopWindow, out var processId);
            return (int)processId;
        }

        private static int TryGetProcessId(object window)
        {
            try
            {
                var hwndObject = window.GetType().InvokeMember("HWND", System.Reflection.BindingFlags.GetProperty, null, window, null);
                // The HWND property may come back boxed as int or long depending on bitness; any
                // other type is treated as no window.
                var hwnd = hwndObject is int
                    ? new IntPtr((int)hwndObject)
                    : hwndObject is long
                    ? new IntPtr((long)hwndObject)
                    : IntPtr.Zero;

                if (hwnd == IntPtr.Zero)
                {
                    return 0;
                }

                GetWindowThreadProcessId(hwnd, out var processId);
                return (int)processId;
            }
            catch
            {
                return 0;
            }
        }

        private static object GetShell()
        {
            // A new Shell.Application instance is created on every call, so the returned
            // ShellWindows collection reflects the current windows.
            var shellType = Type.GetTypeFromProgID("Shell.Application", true);
            var shellInstance = Activator.CreateInstance(shellType);
            var windows = shellType.InvokeMember("Windows", System.Reflection.BindingFlags.InvokeMethod, null, shellInstance, null);
            // Release shell COM object after obtaining the ShellWindows instance to
            // avoid keeping an extra reference to the Shell application server.
            try
            {
                Marshal.FinalReleaseComObject(shellInstance);
            }
            catch
            {
                // ignore
            }

            return windows;
        }

        private static IEnumerable<object> EnumerateWindows(object shellWindows)
        {
            if (shellWindows is System.Collections.IEnumerable enumerable)
            {
                foreach (var item in enumerable)
                {
                    yield return item;
                }

                yield break;
            }
        }

        /// <summary>
        /// Only windows hosted by explorer.exe count; other shell browser hosts in the ShellWindows
        /// collection are skipped.
        /// </summary>
        private static bool IsExplorerWindow(object window)
        {
            try
            {
                var fullName = window.GetType().InvokeMember("FullName", System.Reflection.BindingFlags.GetProperty, null, window, null) as string;
                return !string.IsNullOrEmpty(fullName) && fullName.EndsWith("\\explorer.exe", StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        private void RegisterAlreadyOpenWindows(object shellWindows)
        {
            try
            {
                foreach (var window in EnumerateWindows(shellWindows))
                {
                    if (!IsExplorerWindow(window)) continue;

                    RegisterWebBrowserEvent(window);
                }
            }
            catch (Exception ex)
            {
                logger.LogError($"Failed to enumerate existing Explorer windows. {ex.Message}");
            }
        }

        private void OnWindowRegistered(int cookie)
        {
            // A new window is not connected here; a full re-registration is queued instead, off
            // the event thread.
            if (disposed) return;
            // New windows may have been opened while we were registered — ensure we update subscriptions.
            _ = Task.Run(DelayedRegisterAsync, cts.Token);
        }

        private void OnWindowRevoked(int cookie)
        {
            // Replacing the entire subscription set would temporarily drop connections
            // for other still-open windows, so avoid doing that.
        }

        private bool RegisterWebBrowserEvent(object window)
        {
            try
            {
                var fullName = window.GetType().InvokeMember("FullName", System.Reflection.BindingFlags.GetProperty, null, window, null) as string;
                if (string.IsNullOrEmpty(fullName) || !fullName.EndsWith("\\explorer.exe", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                RegisterWebBrowser(window);

                return true;
            }
            catch (Exception ex)
            {
                logger.LogError($"Failed to register a specific Explorer window. {ex.Message}");
                return false;
            }
        }

        private void RegisterWebBrowser(object window)
        {
            try
            {
                var browserRegistration = WebBrowserEventsRegistration.Advise(window, OnNavigateComplete2, OnDocumentComplete);
                if (browserRegistration != null)
                {
                    webBrowserConnections.Add(browserRegistration);
                }
            }
            catch (Exception ex)
            {
                logger.LogError($"Failed to acquire the WebBrowser interface. {ex.Message}");
            }
        }

        private void OnNavigateComplete2(string folderPath)
        {
            if (disposed) return;
            // Handlers run on the thread pool so slow subscribers do not block the shell's event
            // callback; events can therefore arrive out of order.
            _ = Task.Run(() =>
            {
                try
                {
                    if (IsUnderRoot(folderPath))
                    {
                        logger.LogDebug($"Folder navigation: {folderPath}");
                        FolderNavigation?.Invoke(this, folderPath);
                    }
                }
                catch (Exception ex)
                {
                    logger.LogError($"FolderNavigation handler error. {ex.Message}");
                }
            }, cts.Token);
        }

        private void OnDocumentComplete(string folderPath)
        {
            if (disposed) return;
            _ = Task.Run(() =>
            {
                try
                {
                    if (IsUnderRoot(folderPath))
                    {
                        logger.LogDebug($"Folder listing: {folderPath}");
                        FolderListing?.Invoke(this, folderPath);
                    }
                }
                catch (Exception ex)
                {
                    logger.LogError($"FolderListing handler error. {ex.Message}");
                }
            }, cts.Token);
        }

        private bool IsUnderRoot(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            return IsPathWithinRoot(path, watchPath);
        }

        private static bool IsPathWithinRoot(string path, string rootPath)
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(rootPath))
            {
                return false;
            }

            try
            {
                var normalizedPath = path;
                // The long-path prefix is stripped before normalizing so such paths compare
                // against a root written in plain form.
                if (normalizedPath.StartsWith(@"\\?\"))
                {
                    normalizedPath = normalizedPath.Remove(0, 4);
                }

                var fullPath = Path.GetFullPath(normalizedPath);
                var fullRoot = Path.GetFullPath(rootPath);

                // The character after the root must be a separator, so with root "C:\Drive" the
                // path "C:\Drive2\x" is rejected while "C:\Drive\x" and "C:\Drive" itself match.
                return fullPath.StartsWith(fullRoot, StringComparison.OrdinalIgnoreCase)
                    && (fullPath.Length == fullRoot.Length || fullRoot.EndsWith("\\") || fullPath[fullRoot.Length] == '\\');
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Releases all resources used by the WindowsExplorer instance.
        /// </summary>
        public void Dispose()
        {
            if (disposed) return;
            disposed = true;

            cts.Cancel();
            try
            {
                // Wait for the polling task to complete cancellation.
                pollingTask?.Wait(TimeSpan.FromSeconds(5));
            }
            catch (AggregateException ex) when (ex.InnerExceptions.All(e => e is OperationCanceledException))
            {
                // Expected when task is cancelled
            }
            catch (OperationCanceledException)
            {
                // Expected when task is cancelled
            }

            // Wait for the semaphore to allow this thread to enter.
            registrationLock.Wait();
            try
            {
                DisposeRegistrations();
            }
            finally
            {
                try { registrationLock.Release(); } catch { }
            }

            // A task still running after the wait cannot be disposed.
            if (pollingTask?.IsCompleted == true)
                pollingTask.Dispose();
            cts.Dispose();
            // Clearing the events drops subscriber references so late callbacks raise nothing.
            FolderNavigation = null;
            FolderListing = null;
        }

        private static void SafeDispose(IDisposable disposable)
        {
            try { disposable.Dispose(); } catch { }
        }
    }
}

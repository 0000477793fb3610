using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ErrorInfo = WindowsApi.ErrorInfo;

namespace GalsaZa.FileSystem.Windows
{
    /// <summary>Builds failed results from native errors.</summary>
    internal static class FailedOperationResult
    {
        /// <summary>A result with the given status, the error as its exception and the message.</summary>
        public static OperationResult Create(ErrorInfo error, long count, string message, OperationStatus status)
        {
            return new OperationResult(status, count, message ?? error.ToString(), error.ToException(message));
        }
    }

    /// <summary>Runs a body for each item with a limited number running at once.</summary>
    internal static class ConcurrentRunner
    {
        /// <summary>
        /// Runs <paramref name="body"/> for each item, at most <paramref name="maxDegreeOfParallelism"/>
        /// at once; an exception of one item goes to <paramref name="onError"/> and the others go on.
        /// </summary>
        public static async Task RunAsync<T>(IEnumerable<T> items, Func<T, Task> body, Action<T, Exception> onError, int maxDegreeOfParallelism, CancellationToken cancellationToken)
        {
            ParallelOptions options = new ParallelOptions
            {
                MaxDegreeOfParallelism = Math.Max(1, maxDegreeOfParallelism),
                CancellationToken = cancellationToken,
            };
            try
            {
                await Parallel.ForEachAsync(items, options, async (item, token) =>
                {
                    try
                    {
                        await body(item);
                    }
                    catch (Exception ex)
                    {
                        onError?.Invoke(item, ex);
                    }
                });
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
            }
        }
    }

    /// <summary>Formats durations for the log.</summary>
    internal static class DurationFormatter
    {
        /// <summary>A duration as milliseconds, or seconds from one second on.</summary>
        public static string Format(TimeSpan duration)
        {
            return duration.TotalSeconds >= 1 ? duration.TotalSeconds.ToString("0.###") + " s" : duration.TotalMilliseconds.ToString("0") + " ms";
        }
    }

    /// <summary>Checks that filters share.</summary>
    internal static class FilterHelper
    {
        /// <summary>
        /// Whether a path is in a folder an application keeps its local resources in (the temporary
        /// folder or the local application data folder), where a move takes a file out of sync.
        /// </summary>
        public static bool IsLocalResourceFolder(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;
            string full = Path.GetFullPath(path);
            return IsUnder(full, Path.GetTempPath()) || IsUnder(full, Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
        }

        private static bool IsUnder(string path, string folder)
        {
            if (string.IsNullOrEmpty(folder)) return false;
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return path.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Whether a file is open elsewhere.</summary>
        public static bool IsLocked(string path) => path != null && ChangeGuard.HasConflict(path, null, null);
    }
}

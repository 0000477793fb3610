/*
 * Brings every file under the engine's path to its intended hydrated or dehydrated state and logs
 * counts and timings. ProcessAsync combines the engine's cancellation with the caller's token. It
 * refuses to start while the engine is reconnecting or disconnected, then delegates to
 * HydrateFilesAsync. That method walks the directory tree and runs one handler per file, up to the
 * engine's transfer concurrency limit. It then sums the handlers' results into shared counters.
 */
using App.Storage;
using App.Sync;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using static Localization.StringTable;


namespace GalsaZa.FileSystem.Windows
{
    /// <summary>
    /// Hydrates (downloads) all files of a storage.
    /// </summary>
    public class HydrationSync
    {

        /// <summary>
        /// Source of the root path, engine state, shared cancellation source and concurrency limit
        /// used by both methods.
        /// </summary>
        private readonly EngineWindows engine;
        private readonly ILogger logger;



        internal HydrationSync(EngineWindows engine, ILogger logger)
        {
            this.engine = engine;
            // The field holds a logger created from the one passed in, not the passed logger
            // itself.
            this.logger = logger.CreateLogger(DecodedText55());
        }


        /// <summary>
        /// Hydrates (downloads) all files.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        public async Task ProcessAsync(CancellationToken cancellationToken)
        {
            // The linked source is cancelled when either the engine or the caller cancels, and it
            // is disposed when the using block ends.
            using (CancellationTokenSource linkedCts = CancellationTokenSource.CreateLinkedTokenSource(engine.CancellationTokenSource.Token, cancellationToken))
            {
                CancellationToken sessionToken = linkedCts.Token;

                // Already-cancelled sessions return silently, without logging or throwing.
                if (sessionToken.IsCancellationRequested) return;

                if (engine.State == EngineState.IsReconnecting || engine.State == EngineState.IsDisconnected)
                {
                    // Only these two states block processing; any other engine state proceeds.
                    throw new Exception(DecodedText343());
                }

                logger.LogDebug(DecodedText344(), engine.Path);

                long totalSynchronized = 0;
                Stopwatch swTotal = Stopwatch.StartNew();
                // The total is the number of files hydrated plus files dehydrated.
                totalSynchronized += await HydrateFilesAsync(sessionToken);
                swTotal.Stop();
                logger.LogDebug(string.Format(DecodedText346(), totalSynchronized, DurationFormatter.Format(swTotal.Elapsed)), engine.Path);
            }
        }


        /// <summary>
        /// Hydrates (downloads) all files.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        private async Task<long> HydrateFilesAsync(CancellationToken cancellationToken)
        {
            logger.LogDebug(DecodedText347(), engine.Path);
            if (cancellationToken.IsCancellationRequested)
                return 0;

            long hydrationsRequired = 0;
            long dehydrationsRequired = 0;
            long hydrations = 0;
            long dehydrations = 0;

            // Download all files.
            Stopwatch sw = Stopwatch.StartNew();
            // Files are enumerated recursively across all subdirectories and handed to the
            // callbacks concurrently.
            await ConcurrentRunner.RunAsync<string>(
                Directory.EnumerateFiles(engine.Path, DecodedText153(), SearchOption.AllDirectories),
                    async (filePath) =>
                    {
                        // The four results feed, in order, the required-hydration,
                        // required-dehydration, hydration and dehydration counters.
                        var (hr, dr, h, d) = await new ClientNotificationHandler(filePath, engine, logger).HydrateOrDehydrateAsync(cancellationToken);
                        // The callbacks run concurrently, so the counters are added atomically.
                        Interlocked.Add(ref hydrationsRequired, hr);
                        Interlocked.Add(ref dehydrationsRequired, dr);
                        Interlocked.Add(ref hydrations, h);
                        Interlocked.Add(ref dehydrations, d);
                    },
                    (filePath, ex) =>
                    {
                        // A failure on one file is logged with its path and exception.
                        logger.LogError(DecodedText340(), filePath, null, ex);
                    },
                    engine.MaxTransferConcurrentRequests,
                    cancellationToken);


            sw.Stop();
            // A summary is logged only when some work was required, for example 4 hydrated of 5
            // required.
            if (hydrationsRequired > 0)
            {
                logger.LogMessage(string.Format(DecodedText348(), hydrations, hydrationsRequired, DurationFormatter.Format(sw.Elapsed)));
            }
            if (dehydrationsRequired > 0)
            {
                logger.LogMessage(string.Format(DecodedText349(), dehydrations, dehydrationsRequired, DurationFormatter.Format(sw.Elapsed)));
            }
            // For example, 3 files hydrated plus 2 files dehydrated returns 5.
            return hydrations + dehydrations;
        }

    }
}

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

        private readonly EngineWindows engine;
        private readonly ILogger logger;



        internal HydrationSync(EngineWindows engine, ILogger logger)
        {
            this.engine = engine;
            this.logger = logger.CreateLogger(DecodedText55());
        }


        /// <summary>
        /// Hydrates (downloads) all files.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        public async Task ProcessAsync(CancellationToken cancellationToken)
        {
            using (CancellationTokenSource linkedCts = CancellationTokenSource.CreateLinkedTokenSource(engine.CancellationTokenSource.Token, cancellationToken))
            {
                CancellationToken sessionToken = linkedCts.Token;

                // Returning before the engine state check means a cancelled session never throws,
                // even while disconnected.
                if (sessionToken.IsCancellationRequested) return;

                // Hydration needs a live connection, so a reconnecting or disconnected engine
                // fails at once rather than per file.
                if (engine.State == EngineState.IsReconnecting || engine.State == EngineState.IsDisconnected)
                {
                    throw new Exception(DecodedText343());
                }

                logger.LogDebug(DecodedText344(), engine.Path);

                long totalSynchronized = 0;
                Stopwatch swTotal = Stopwatch.StartNew();
                long synchronized = totalSynchronized;
                // The total is bytes, not files: HydrateFilesAsync returns downloaded plus updated
                // bytes.
                totalSynchronized = synchronized + await HydrateFilesAsync(sessionToken);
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

            long filesDownloaded = 0;
            long filesUpdated = 0;
            long bytesDownloaded = 0;
            long bytesUpdated = 0;

            // Download all files.
            Stopwatch sw = Stopwatch.StartNew();
            // At most MaxTransferConcurrentRequests files are processed at once; a failing file is
            // logged and, going by the handler, the loop moves on.
            await ConcurrentRunner.RunAsync<string>(
                Directory.EnumerateFiles(engine.Path, DecodedText153(), SearchOption.AllDirectories),
                    async (filePath) =>
                    {
                        var (fd, fu, bd, bu) = await new ClientNotificationHandler(filePath, engine, logger).GetSpaceUsageAsync(cancellationToken);
                        // These counters are updated from concurrently running callbacks without
                        // synchronization.
                        filesDownloaded += fd;
                        filesUpdated += fu;
                        bytesDownloaded += bd;
                        bytesUpdated += bu;
                    },
                    (filePath, ex) =>
                    {
                        logger.LogError(DecodedText340(), filePath, null, ex);
                    },
                    engine.MaxTransferConcurrentRequests,
                    cancellationToken);


            sw.Stop();
            // Each summary line is logged only if at least one file fell into that category.
            if (filesDownloaded > 0)
            {
                logger.LogMessage(string.Format(DecodedText348(), bytesDownloaded, filesDownloaded, DurationFormatter.Format(sw.Elapsed)));
            }
            if (filesUpdated > 0)
            {
                logger.LogMessage(string.Format(DecodedText349(), bytesUpdated, filesUpdated, DurationFormatter.Format(sw.Elapsed)));
            }
            // For example, 3 files totalling 1200 bytes fetched plus 2 already present totalling
            // 800 bytes returns 2000.
            return bytesDownloaded + bytesUpdated;
        }

    }
}

/*
 * Runs a repeating synchronization loop for one path of an engine. StartAsync links the caller's
 * token with the engine's token and runs a first pass at once. Each pass (ProcessAsync) runs
 * outgoing sync, pooling incoming sync when that mode is chosen, hydration, locked-file sync and a
 * file-system purge, in that order. It then rearms a one-shot timer, so the next pass starts only
 * after the current one ends. StopAsync and Dispose stop the timer and cancel the shared token,
 * which ends the chain, and every state change goes through SetSyncState, which raises
 * BeforeStateChanged and StateChanged around the update.
 */
using GalsaZa.FileSystem.Synchronization;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using GalsaZa.FileSystem.Windows;
using App.Storage;

namespace GalsaZa.FileSystem.Windows
{
    /// <summary>
    /// Synchronization service.
    /// </summary>
    public class SyncService : ISyncService, IDisposable
    {
        #region Properties and Fields

        /// <summary>
        /// Outgoing sync.
        /// </summary>
        public readonly OutgoingSync Outgoing;

        /// <summary>
        /// Incoming poling sync.
        /// </summary>
        public readonly IncomingPoolingSync IncomingPooling;

        /// <summary>
        /// Hydration Sync
        /// </summary>
        public readonly HydrationSync Hydration;

        /// <summary>
        /// Runs after hydration in each pass, and its result is merged into the result that
        /// ProcessAsync returns.
        /// </summary>
        internal readonly LockedFileSynchronizer ItemTracker;

        /// <summary>
        /// Logger.
        /// </summary>
        public readonly ILogger Logger;

        /// <summary>
        /// Incoming synchronization mode.
        /// </summary>
        public IncomingSyncMode IncomingSyncMode = IncomingSyncMode.Auto;

        /// <summary>
        /// Default wait between the end of one pass and the start of the next: 10000 ms is 10
        /// seconds. It is read only when the timer is created.
        /// </summary>
        private const double syncIntervalMs = 10000;

        /// <summary>
        /// One-shot timer: AutoReset is false, so it fires once per Start, and ProcessScheduled
        /// restarts it after each pass.
        /// </summary>
        private readonly System.Timers.Timer syncScheduler = null;

        private readonly string path;

        private readonly EngineWindows engine;

        /// <summary>
        /// Replaced on each StartAsync. Cancelling either the caller's token or the engine's token
        /// cancels it, and ProcessScheduled reads its token to decide whether to keep scheduling.
        /// </summary>
        private CancellationTokenSource registrationCancellationTokenSource;

         /// <inheritdoc/>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsSyncIdSupported { get; internal set; } = false;

        /// <summary>
        /// Sync schedule interval in miliseconds. Defaults to 10000 (10 seconds). 
        /// </summary>
        public double SyncIntervalMs
        {
            get
            {
                return syncScheduler.Interval;
            }
            set
            {
                // Assigned straight to the timer, so it governs the next wait. System.Timers.Timer
                // rejects zero or negative values with an exception.
                syncScheduler.Interval = value;
            }
        }

        /// <inheritdoc/>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual SynchronizationState SyncState { get; private set; } = SynchronizationState.Stopped;

        /// <inheritdoc/>
        public event SyncronizationEvent BeforeStateChanged;

        /// <inheritdoc/>
        public event SyncronizationEvent StateChanged;

        #endregion

        #region Methods

        internal SyncService(string path, EngineWindows engine, int processId, ILogger logger)            
        {
            syncScheduler = new System.Timers.Timer(syncIntervalMs);
            syncScheduler.AutoReset = false;
            syncScheduler.Elapsed += OnSchedule;

            this.path = path;
            this.engine = engine;
            this.Logger = logger.CreateLogger(GetType().Name);
            this.Outgoing = new OutgoingSync(engine, engine.MaxTransferConcurrentRequests, this.Logger);
            this.IncomingPooling = new IncomingPoolingSync(engine, engine.MaxTransferConcurrentRequests, this.Logger);
            this.Hydration = new HydrationSync(engine, this.Logger);
            this.ItemTracker = new LockedFileSynchronizer(engine, this.Logger);
        }

        /// <summary>
        /// Starts scheduled synchronizations
        /// </summary>
        /// <param name="cancellationToken"></param> 
        /// <returns>Task.</returns>
        public async Task StartAsync(CancellationToken cancellationToken = default)
        {
            // In any state other than Stopped a second call does nothing, so only one scheduling
            // chain is started.
            if (SyncState != SynchronizationState.Stopped)
            {
                return;                
            }
                
            // The previous source, possibly cancelled by StopAsync, is disposed before a fresh one
            // replaces it, so a restart after a stop does not begin already cancelled.
            this.registrationCancellationTokenSource?.Dispose();
            this.registrationCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, engine.CancellationTokenSource.Token);
            
            SetSyncState(SynchronizationState.Starting);
            // The first pass runs inline, so StartAsync completes only after it, with the timer
            // armed for later passes.
            await ProcessScheduled();            
        }

        /// <summary>
        /// Stops scheduled synchronizations.
        /// </summary>
        /// <returns>Task.</returns>
        public Task StopAsync()
        {
            syncScheduler.Stop();
            try
            {
                // Cancel may meet a source already disposed by Dispose; that case is ignored so
                // stopping still ends in Stopped.
                registrationCancellationTokenSource?.Cancel();
            }
            catch (ObjectDisposedException) { }
            SetSyncState(SynchronizationState.Stopped);

            return Task.CompletedTask;
        }
            
        /// <summary>
        /// Sets new state and fires events.
        /// </summary>
        /// <param name="newState">New state</param>
        private void SetSyncState(SynchronizationState newState)
        {
            Logger.LogDebug($"{newState}", this.path);            
            // BeforeStateChanged sees SyncState still holding the old value, and StateChanged is
            // raised after the update. Both handlers run synchronously on the calling thread.
            if (BeforeStateChanged != null)
            {
                BeforeStateChanged(this, new SynchEventArgs { OldState = this.SyncState, NewState = newState });
            }

            var oldState = this.SyncState;
            this.SyncState = newState;

            if(StateChanged!=null)
            {
                StateChanged(this, new SynchEventArgs { OldState = oldState, NewState = newState });
            }
        }

        /// <summary>
        /// Sync scheduler. Fires when sync interval elapses.
        /// </summary>
        /// <param name="sender">Timer object.</param>
        /// <param name="ee">Event arguments.</param>
        private async void OnSchedule(object sender, ElapsedEventArgs ee)
        {
            // Declared async void to fit the Elapsed handler signature.
            await ProcessScheduled();
        }

        /// <summary>
        /// Synchronization run on sync period.
        /// </summary>
        /// <returns>Task.</returns>
        private async Task ProcessScheduled()
        {
            // Relies on StartAsync having created the source. Once it is cancelled, the chain ends
            // here without processing.
            CancellationToken cancellationToken = this.registrationCancellationTokenSource.Token;
            if(cancellationToken.IsCancellationRequested)
            {
                // Done.
                return;
            }

            try
            {
                await ProcessAsync(cancellationToken);
            }
            finally
            {
                // The timer is rearmed even after a failed pass, but only while not cancelled, so
                // a StopAsync during a pass leaves the timer off.
                if (!cancellationToken.IsCancellationRequested)
                {
                    // Schedule next sync.
                    syncScheduler.AutoReset = false;
                    syncScheduler.Start();
                }
            }            
        }

         /// <inheritdoc/>
        public virtual async Task<OperationResult> ProcessAsync(CancellationToken cancellationToken = default)
        {
            OperationResult result = new OperationResult();

            // Keeps a manual call and a scheduled pass from overlapping: a second caller gets
            // SynchronizationPaused and no step runs.
            if (SyncState == SynchronizationState.Processing)
            {
                return result.SetFailed(OperationStatus.SynchronizationPaused, null);
            }

            if (cancellationToken.IsCancellationRequested)
            {
                return result.SetFailed(OperationStatus.Cancelled, null);
            }

            try
            {
                SetSyncState(SynchronizationState.Processing);

                await Outgoing.ProcessAsync(cancellationToken);

                // The mode is read from the engine's SyncService. When it is Pooling, the pooling
                // result replaces the empty initial result.
                if(engine.SyncService.IncomingSyncMode == IncomingSyncMode.Pooling)
                {
                    result = await IncomingPooling.ProcessAsync(cancellationToken);
                }

                await Hydration.ProcessAsync(cancellationToken);

                // The locked-file result is merged into result, so the caller sees it together
                // with any pooling outcome.
                OperationResult lockedFilesResult = await ItemTracker.SyncAsync(cancellationToken);
                result.Merge(lockedFilesResult);
                // Purge runs last, after every other step, and logs through the engine's logger.
                await engine.FileSystemAccessor.PurgeAsync(cancellationToken, engine.Logger);                

                if(SyncState != SynchronizationState.Stopped)
                {
                    // Something could change state while we are processing.
                    SetSyncState(SynchronizationState.Idle);
                }                    
            }
            catch (Exception ex)
            {
                // Any exception from a step skips the remaining steps. It is recorded in result
                // and returned rather than rethrown.
                result.SetException(ex);
                Logger.LogError("Synchonization error.", engine.Path, null, ex);
                // A failed run ends like a finished one, so the next run is not reported as paused.
                if (SyncState != SynchronizationState.Stopped)
                {
                    SetSyncState(SynchronizationState.Idle);
                }
            }

            return result;
        }

        #endregion

        #region IDisposable

        private bool isDisposed = false;

        /// <summary>
        /// Dispose.
        /// </summary>
        /// <param name="disposing">Indicates whether the method is called from Dispose (if true) or from finalizer (if false).</param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeat calls do nothing.
            if (!isDisposed)
            {
                // With disposing false only the flag is set and managed objects are left
                // untouched.
                if (disposing)
                {
                    // Dispose managed resources.
                    syncScheduler.Stop();
                    syncScheduler.Dispose();
                    // Cancelled first, so a run still in progress schedules no next run on the
                    // disposed timer.
                    registrationCancellationTokenSource?.Cancel();
                    registrationCancellationTokenSource?.Dispose();
                    Logger.LogDebug("IDisposable");
                }

                this.isDisposed = true;
            }
        }

        /// <summary>
        /// Dispose. Calls overloaded Dispose(bool disposing).
        /// </summary>
        public void Dispose()
        {

            Dispose(true);
        }
        #endregion
    }
}

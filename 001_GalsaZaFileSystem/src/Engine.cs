using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.License;

#nullable enable

namespace GalsaZa.FileSystem
{
    /// <summary>
    /// A base abstract class of the Engine component that provides synchronization, business logic and certain operation customization.
    /// </summary>
    public abstract class Engine : IEngine
    {
        /// <summary>
        /// Local file system path at which the provider is registered.
        /// </summary>
        public string Path;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool throwExceptions = false;

        /// <summary>
        /// Flag indicating whether errors passed to <see cref="RiseError"/> are rethrown to the caller.
        /// </summary>
        public bool ThrowExceptions
        {
            get { return throwExceptions; }
            set { throwExceptions = value; }
        }

        #region GalsaZa License

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string? license = null;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string? licenseDomain = null;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool domainHasLicense = false;


        /// <summary>
        /// License as a base64 encoded string. 
        /// </summary>
        public string? License
        {
            get { return license; }
            set { license = value; }
        }

        /// <summary>
        /// Customer license domain. 
        /// </summary>
        public string? LicenseDomain
        {
            get { return licenseDomain; }
            set { licenseDomain = value; }
        }


        /// <summary>
        /// Flag indicating if a valid license is available for this domain.
        /// <para>This property must be set by a component which supports multiple domains.</para> 
        /// </summary>
        public bool DomainHasLicense
        {
            get { return domainHasLicense; }
            set { domainHasLicense = value; }
        }

        #endregion

        #region State

        private EngineState state = EngineState.Stopped;

        /// <inheritdoc />
        public EngineState State
        {
            get { return state; }
            protected set
            {
                // Legal moves are Stopped to Starting, Starting to Running, and any state other
                // than Stopped to Stopped, which includes a failed start going from Starting to
                // Stopped. Repeating Starting or Running, or stopping twice, throws. Moves into
                // any other value are not checked.
                EngineState oldState = state;
                // Checking if transition is legal.
                if ((value == EngineState.Starting && oldState != EngineState.Stopped) ||
                    (value == EngineState.Running && oldState != EngineState.Starting) ||
                    (value == EngineState.Stopped && oldState == EngineState.Stopped))
                {
                    // The message gets the requested state first and the current state second.
                    throw new InvalidOperationException(string.Format(Resources.IllegalStateTransition, value, state.ToString()));
                }

                StateChangeEventArgs e = new StateChangeEventArgs();
                e.OldState = oldState;
                e.NewState = value;

                // The state is stored before the event is raised. Handlers reading State therefore
                // see the new value, and the change stays in place even if a handler throws.
                state = value;

                OnStateChanged(e);
            }
        }

        #endregion

        #region Logging

        /// <summary>
        /// Logs messages, warnings and errors.
        /// </summary>
        public readonly ILogger Logger;

        #endregion

        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        protected Engine()
        {
            // Both constructors reach this one, so Logger is always set before any method can log.
            Logger = new Internal.Logger(Resources.ComponentNameEngine, this);
        }

        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        /// <param name="license">GalsaZa license.</param>
        /// <param name="licenseDomain">License Domain.</param>
        /// <param name="path">The local file system path at which the provider is registered.</param>
        protected Engine(string license, string licenseDomain, string path) : this()
        {
            Path = path;
            License = license;
            LicenseDomain = licenseDomain;
        }

        /// <summary>
        /// Validates provider settings.
        /// </summary>
        public async Task ValidateSettingsAsync()
        {
            // Path is checked before the license so that an empty path fails without a license
            // lookup. Both null and an empty string raise ArgumentNullException.
            if (string.IsNullOrEmpty(Path))
            {
                throw new ArgumentNullException(Resources.PathArgument); 
            }

            // DomainHasLicense is overwritten on every call, including with false.
            bool hasDomainLicense = await LicenseValidator.CheckLicenseIsValidAsync(License, LicenseDomain);
            DomainHasLicense = hasDomainLicense;
        }


        #region Executables

        /// <summary>
        /// Gets menu command information.
        /// </summary>
        /// <param name="menuGuid">Guid of the menu command.</param>
        /// <param name="operationContext">Operation context.</param>
        /// <returns>The MenuCommand value for the specified menu.</returns>
        public virtual async Task<IMenuCommand?> GetMenuCommandAsync(Guid menuGuid, IOperationContext? operationContext = null)
        {
            // By default no menu commands are supplied; a derived engine overrides this to return
            // one.
            return null;
        }

        #endregion

        #region Status and Log

        /// <inheritdoc />
        public event StateChangedEventHandler? StateChanged;

        /// <summary>
        /// Raises the <see cref="StateChanged"/> event.
        /// </summary>
        /// <param name="e"><see cref="StateChangeEventArgs"/> arguments.</param>
        protected virtual void OnStateChanged(StateChangeEventArgs e)
        {
            // Handlers run synchronously on the thread that changed State, before the setter
            // returns.
            StateChanged?.Invoke(this, e);
        }

        /// <inheritdoc />
        public delegate void StateChangedEventHandler(Engine sender, StateChangeEventArgs e);

        /// <inheritdoc />
        public class StateChangeEventArgs : EventArgs
        {
            /// <inheritdoc />
            public EngineState OldState;

            /// <inheritdoc />
            public EngineState NewState;
        }

        /// <inheritdoc />
        public void RiseError(string message, string? sourcePath = null, string? targetPath = null, Exception? ex = null, IOperationContext? operationContext = null,
         [CallerLineNumber] int callerLineNumber = 0,
         [CallerMemberName] string? callerMemberName = null,
         [CallerFilePath] string? callerFilePath = null)
        {
            // The report to Error subscribers always runs before any rethrow. If a handler throws
            // while ThrowExceptions is set and ex is given, the rethrow in finally replaces the
            // handler's exception.
            try
            {
                // The caller line, member and file are filled in by the compiler at the call site,
                // not here.
                OnError(new EngineErrorEventArgs()
                {
                    ComponentName = Logger.ComponentName,
                    Message = message,
                    SourcePath = sourcePath,
                    TargetPath = targetPath,
                    Exception = ex,
                    OperationContext = operationContext,
                    CallerLineNumber = callerLineNumber,
                    CallerMemberName = callerMemberName,
                    CallerFilePath = callerFilePath
                });
            }
            finally
            {
                // Rethrow exception back to provider if ThrowExceptions property is set to true or next the provider will not know what went wrong.
                if (ThrowExceptions && ex != null)
                {
                    // Rethrows ex with its original stack trace kept, instead of restarting the
                    // trace at this method.
                    ExceptionDispatchInfo.Capture(ex).Throw();
                    throw ex;
                }
            }
        }

        /// <inheritdoc />
        public event EngineErrorEventHandler? Error;

        internal virtual void OnError(EngineErrorEventArgs e)
        {
            Error?.Invoke(this, e);
        }

        /// <inheritdoc />
        public event EngineMessageEventHandler? Message;

        internal virtual void OnMessage(EngineMessageEventArgs e)
        {
            Message?.Invoke(this, e);
        }

        /// <summary>
        /// Low level event generated at certain application life cycle stage.
        /// </summary>
        public event EngineMessageEventHandler? Debug;


        internal virtual void OnDebug(EngineMessageEventArgs e)
        {
            Debug?.Invoke(this, e);
        }


        #endregion

        #region Methods to allow sharing Logger between provider and engine.

        /// <summary>
        /// Using only a provider's logger to avoid having different logs.
        /// </summary>
        public string ComponentName { get { return Logger.ComponentName; } }

        /// <inheritdoc />
        /// <param name="componentName">Component name.</param>
        public ILogger CreateLogger(string componentName)
        {
            return Logger.CreateLogger(componentName);
        }


        #endregion

        #region Abstract Methods

        /// <summary>
        /// Gets file system item.
        /// </summary>
        /// <param name="itemId">Platform specific item unique ID. Null for root folder.</param>
        /// <param name="itemType">The type of the item: file, folder or symbolic link.</param>
        /// <param name="context">Operation context.</param>
        /// <param name="logger">Logger.</param>
        /// <returns>File system item instance.</returns>
        public abstract Task<IFileSystemItem> GetFileSystemItemAsync(byte[] itemId, FileSystemItemType itemType, IContext context, ILogger logger = null);

        /// <summary>
        /// Checks whether cloud API is authenticated.
        /// </summary>
        /// <param name="itemsChange">The changes objects, which holds non-uploaded files and non-synchronized changes.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        public virtual async Task<bool> IsAuthenticatedAsync(IItemsChange itemsChange, CancellationToken cancellationToken)
        {
            // By default the engine reports itself as authenticated; a derived engine overrides
            // this to perform a real check.
            return true;
        }

        /// <inheritdoc />
        public abstract Task<bool> FilterAsync(SyncDirection direction, OperationType operationType, string userFileSystemPath, FileSystemItemType itemType, string userFileSystemNewPath, IOperationContext operationContext);

        /// <inheritdoc />
        public abstract Task StartAsync(bool processChanges = true, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Sets the storage root id.
        /// </summary>
        /// <param name="remoteStorageRootItemId">Root folder item Id.</param>
        public abstract void SetRemoteStorageRootItemId(byte[] remoteStorageRootItemId);
        
        /// <inheritdoc />
        public abstract Task StopAsync();

        /// <inheritdoc />
        public abstract IServerCollectionNotifications ServerNotifications(string? userFileSystemPath = null, ILogger? logger = null);
        /// <inheritdoc />
        public abstract IServerCollectionNotifications ServerNotifications(byte[] remoteStorageItemId, ILogger? logger = null);

        #endregion

        #region IDisposable

        private bool disposed = false;

        /// <summary>
        /// Releases the unmanaged resources used by the object and optionally releases managed resources.
        /// </summary>
        /// <param name="disposing">true to release resources; false to ignore.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // If you need thread safety, use a lock around these  
                // operations, as well as in your methods that use the resource. 
                if (disposing)
                {
                    // Stops only a Running or Starting engine, and blocks the calling thread until
                    // StopAsync completes.
                    if (State == EngineState.Running || State == EngineState.Starting)
                    {
                        StopAsync().GetAwaiter().GetResult();
                    }
                }
                // Reached only if StopAsync did not throw. After a throw, disposed stays false and
                // a later Dispose tries to stop again. Once set, later calls do nothing.
                disposed = true;
            }
        }

        /// <summary>
        /// Releases all resources used by this object.
        /// </summary>
        public virtual void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}

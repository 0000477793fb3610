/*
 * Turns logging calls into engine events. Each Log method copies its arguments, together with this
 * logger's component name, into a fresh event-arguments object and hands it to the engine's error,
 * message or debug handler. The caller's line number, member name and file path are filled in by
 * the compiler through the caller-info attributes unless the caller passes them explicitly.
 * CreateLogger produces further loggers bound to the same engine, so every logger in the chain
 * reports through one place.
 */
using System;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.IO;

namespace GalsaZa.FileSystem.Internal
{
    /// <summary>
    /// Implements logging functionality.
    /// </summary>
    internal class Logger : ILogger
    {
        /// <summary>Logger component name</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly String m_componentName = null;

        /// <summary>Logger component name</summary>
        public String ComponentName
        {
            get
            {
                // The value is set once in the constructor and is readonly, so every event this
                // logger raises carries the same component name.
                return m_componentName;
            }
        }


        /// <summary>Associated file system engine.</summary>
        protected readonly Engine m_engine;


        /// <summary>
        /// Initializes logger.
        /// </summary>
        /// <param name="componentName">Logger component name.</param>
        /// <param name="engine">File system engine.</param>
        internal Logger(string componentName, Engine engine)
        {
            m_componentName = componentName;
            // Every Log method calls into this engine, so whatever engine is passed here receives
            // all events from this logger and from any logger it creates.
            m_engine = engine;
        }

        /// <inheritdoc />
        public ILogger CreateLogger(string componentName)
        {
            // Only the component name differs in the new logger; the engine reference is shared.
            return new Logger(componentName, m_engine);
        }

        /// <inheritdoc />
        public void LogError(string message, string sourcePath = null, string targetPath = null, 
            Exception ex = null, IOperationContext operationContext = null, IMetadata metadata = null,
            [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = null, [CallerFilePath] string callerFilePath = null)
        {
            // This is the only method that sets the Exception field; a null ex still raises the
            // error event, just with a null Exception.
            m_engine.OnError(new EngineErrorEventArgs()
            {
                ComponentName = ComponentName,
                Message = message,
                SourcePath = sourcePath,
                TargetPath = targetPath,
                Exception = ex,
                OperationContext = operationContext,
                Metadata = metadata,
                CallerLineNumber = callerLineNumber,
                CallerMemberName = callerMemberName,
                CallerFilePath = callerFilePath
            });
        }

        /// <inheritdoc />
        public void LogMessage(string message, string sourcePath = null, string targetPath = null, 
            IOperationContext operationContext = null, IMetadata metadata = null,
            [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = null, [CallerFilePath] string callerFilePath = null)
        {
            // These are the same fields as the error event minus Exception, so message handlers
            // get identical context.
            m_engine.OnMessage(new EngineMessageEventArgs()
            {
                ComponentName = ComponentName,
                Message = message,
                SourcePath = sourcePath,
                TargetPath = targetPath,
                OperationContext = operationContext,
                Metadata = metadata,
                CallerLineNumber = callerLineNumber,
                CallerMemberName = callerMemberName,
                CallerFilePath = callerFilePath
            });
        }

        /// <inheritdoc />
        public void LogDebug(string message, string sourcePath = null, string targetPath = null, 
            IOperationContext operationContext = null, IMetadata metadata = null,
            [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = null, [CallerFilePath] string callerFilePath = null)
        {
            // This builds the same arguments as LogMessage but routes them to OnDebug, keeping
            // debug output on a separate engine handler.
            m_engine.OnDebug(new EngineMessageEventArgs()
            {
                ComponentName = ComponentName,
                Message = message,
                SourcePath = sourcePath,
                TargetPath = targetPath,
                OperationContext = operationContext,
                Metadata = metadata,
                CallerLineNumber = callerLineNumber,
                CallerMemberName = callerMemberName,
                CallerFilePath = callerFilePath
            });
        }
    }
}

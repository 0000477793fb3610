using System;
using System.Runtime.CompilerServices;

namespace GalsaZa.FileSystem
{
    /// <summary>
    /// Logs errors, messages and debug output of a component.
    /// </summary>
    public interface ILogger
    {
        /// <summary>Logger component name.</summary>
        string ComponentName { get; }

        /// <summary>Creates a logger with another component name that reports to the same place.</summary>
        /// <param name="componentName">Component name.</param>
        ILogger CreateLogger(string componentName);

        /// <summary>Logs an error.</summary>
        void LogError(string message, string sourcePath = null, string targetPath = null,
            Exception ex = null, IOperationContext operationContext = null, IMetadata metadata = null,
            [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = null, [CallerFilePath] string callerFilePath = null);

        /// <summary>Logs a message.</summary>
        void LogMessage(string message, string sourcePath = null, string targetPath = null,
            IOperationContext operationContext = null, IMetadata metadata = null,
            [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = null, [CallerFilePath] string callerFilePath = null);

        /// <summary>Logs a debug message.</summary>
        void LogDebug(string message, string sourcePath = null, string targetPath = null,
            IOperationContext operationContext = null, IMetadata metadata = null,
            [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = null, [CallerFilePath] string callerFilePath = null);
    }
}

using System;

namespace GalsaZa.FileSystem
{
    /// <summary>
    /// Arguments for error, message and debug message events of the engine.
    /// </summary>
    public class EngineMessageEventArgs : EventArgs
    {
        /// <summary>Value of the accompanying textual message.</summary>
        public string Message;

        /// <summary>Logger component name.</summary>
        public string ComponentName;

        /// <summary>Path where current operation from.</summary>
        public string SourcePath;

        /// <summary>Path where current operation to (if applicable).</summary>
        public string TargetPath;

        /// <summary>Context of the operation (for custom call context or content stream).</summary>
        public IOperationContext OperationContext;

        /// <summary>Metadata of the affected item (if it is available).</summary>
        public IMetadata Metadata;

        /// <summary>Method name were the event occured.</summary>
        public string CallerMemberName;

        /// <summary>Source file path were the event occured.</summary>
        public string CallerFilePath;

        /// <summary>Source file line number were the method is called.</summary>
        public int CallerLineNumber = 0;
    }
}

using System;

namespace GalsaZa.FileSystem
{
    /// <summary>
    /// Arguments for the error event of the engine.
    /// </summary>
    public class EngineErrorEventArgs : EngineMessageEventArgs
    {
        /// <summary>Exception that was thrown.</summary>
        public Exception Exception;
    }
}

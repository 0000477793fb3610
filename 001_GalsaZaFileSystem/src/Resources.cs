namespace GalsaZa.FileSystem
{
    /// <summary>
    /// Readable texts of the library.
    /// </summary>
    internal static class Resources
    {
        /// <summary>Format: {0} is the requested state, {1} the current state.</summary>
        public const string IllegalStateTransition = "Illegal engine state transition to {0} from {1}.";
        public const string ComponentNameEngine = "Engine";
        public const string PathArgument = "Path";
        public const string ProductName = "GalsaZa File System";
        public const string BooleanValueRequired = "The value must be a Boolean.";
        public const string DateTimeValueRequired = "The value must be a DateTime or a DateTimeOffset.";
        public const string DoubleValueRequired = "The value must be a Double.";
        public const string StringValueRequired = "The value must be a String.";
        public const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Texts of the folder watcher.
        /// </summary>
        internal static class Strings
        {
            public const string WatcherStarted = "Folder watcher started.";
            public const string WatcherStopped = "Folder watcher stopped.";
            public const string WatcherAborted = "Folder watcher aborted.";
            /// <summary>Format: {0} is the change type.</summary>
            public const string Event = "{0} event.";
            /// <summary>Format: {0} is the change type.</summary>
            public const string EventHandlerError = "Error while handling the {0} event.";
        }
    }

    /// <summary>
    /// Build information.
    /// </summary>
    internal static class BuildInfo
    {
        /// <summary>Date of this build, in the form the licence check parses.</summary>
        public const string BuildDate = "2026-12-14";
    }
}

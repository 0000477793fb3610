using System;

namespace GalsaZa.FileSystem
{
    /// <summary>
    /// Arguments for the properties change event.
    /// </summary>
    public class PropertyChangeEventArgs : EventArgs
    {
        /// <summary>Property operation type.</summary>
        public PropertyOperation Operation;

        /// <summary>Dead property name.</summary>
        public string Key;

        /// <summary>Dead property value (set operation only).</summary>
        public object Value;

        /// <summary>In-sync interace that is notifying the client application about deletion or update of properties.</summary>
        public IDataItem DataItem;
        
        /// <summary>Set synchronization operation result here.</summary>
        public OperationResult Result;

        /// <summary>File or folder item path to modified property of.</summary>
        public string Path;

        /// <summary>File or folder metadata.</summary>
        public IMetadata Metadata;
    }
}

using System;
using GalsaZa.FileSystem;
using System.Diagnostics;

#nullable enable

namespace GalsaZa.FileSystem
{
    /// <summary>
    /// Base class that provides extensible metadata support for a <see cref="IFileSystemItem"/>. 
    /// </summary>
    public class FileSystemItemPropertyData
    {
        #region PropertyValue

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private object? value;

        /// <summary>
        /// Gets or sets a property value.
        /// </summary>
        public virtual object? Value
        {
            // Null until assigned. Typed subclasses cast this value in their getters, so they
            // depend on it having been set.
            get { return value; }
            // The base type accepts any object, including null. Typed subclasses narrow this by
            // overriding Value.
            set { this.value = value; }
        }

        /// <summary>
        /// Property Id.
        /// </summary>
        public int Id
        {
            // Stays 0 if never assigned.
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Icon that represents the provisioned value. 
        /// Path format: "[File path],-[resource id]" or "[File path],[index]".
        /// </summary>
        public string? IconResource
        {
            get { return iconResource; }
            set { iconResource = value; }
        }

        #endregion

        #region Non Public Members

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int id;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string? iconResource;

        #endregion


        /// <summary>
        /// Returns string representation of the property.
        /// </summary>
        /// <returns>String representation of the property.</returns>
        public override string? ToString() => Value?.ToString();
    }
}

using Localization;
using GalsaZa.FileSystem.Windows;
using System;
using System.Collections.Generic;

namespace GalsaZa.FileSystem.Windows
{
    /// <inheritdoc />
    public class ContextWindows: IContext
    {
        /// <summary>
        /// Path to the downloaded file.
        /// </summary>
        public string FileNameHint { get; private set; }

        /// <summary>
        /// User context.
        /// </summary>
        /// <param name="path">Path to the downloaded file.</param>
        public ContextWindows(string path)
        {
            // When the path starts with this prefix, its first four characters are removed. A null
            // path throws here.
            if (path.StartsWith(StringTable.DecodedText9()))
            {
                path = path.Remove(0, 4);
            }

            this.FileNameHint = path;
        }
    }
}

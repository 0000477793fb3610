/*
 * Converts between column descriptions and shell property keys, and turns Explorer location URLs
 * into local paths. ToPropertyKey picks its source by how the column is defined: a format and
 * property ID pair, a cloud column ID paired with a fixed format GUID, or a name resolved through
 * propsys.dll. ToColumnListItem maps a key back to a column. URL conversion returns null instead
 * of throwing.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using GalsaZa.FileSystem.Windows.Explorer;
namespace App.ColumnBridge
{
    internal static class PropertyKeyExtensions
    {
        /// <summary>
        /// Extracts a filesystem path from an Explorer LocationURL.
        /// Handles percent-encoded file: URIs as well as non-encoded ones.
        /// </summary>
        public static string UriToLocalPath(string locationUrl)
        {
            if (string.IsNullOrEmpty(locationUrl)) return null;

            // A malformed URI throws from the Uri constructor; that is swallowed here, so callers
            // only need to check for null.
            try
            {
                // Only file: URIs map to a local path.
                if (locationUrl.StartsWith(Uri.UriSchemeFile, StringComparison.OrdinalIgnoreCase))
                {
                    // Parse the URI directly (handles percent-encoded file URIs).
                    var uri = new Uri(locationUrl);
                    if (uri.IsFile) return uri.LocalPath;
                }
            }
            catch
            {
                // ignore
            }

            return null;
        }

        [DllImport("propsys.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int PSGetPropertyKeyFromName([MarshalAs(UnmanagedType.LPWStr)] string pszName, out ColumnKey ppropkey);

        public static ColumnListItem ToColumnListItem(this ColumnKey key, ColumnVisibility visibility = ColumnVisibility.Visible)
        {
            // The unchecked cast keeps the bit pattern: a pid of 0xFFFFFFFF becomes -1, and the
            // cast back to uint in ToPropertyKey restores it.
            return new ColumnListItem(key.fmtid, unchecked((int)key.pid), visibility);
        }

        public static ColumnKey ToPropertyKey(this ColumnListItem column)
        {
            if (column == null) throw new ArgumentNullException(nameof(column));
            switch (column.DefinedBy)
            {
                case ColumnIdentifierType.PropertyAndFormat:
                    return new ColumnKey(column.FormatID, unchecked((uint)column.PropID));

                case ColumnIdentifierType.CloudColumnId:
                    // Every cloud column shares this one format GUID; only PropID tells them
                    // apart.
                    return new ColumnKey(CloudFormatId, unchecked((uint)column.PropID));

                case ColumnIdentifierType.Name:
                    if (string.IsNullOrEmpty(column.Name)) throw new InvalidOperationException("ColumnListItem.Name is null or empty");
                    if (TryGetPropertyKeyFromName(column.Name, out var fromName)) return fromName;
                    throw new InvalidOperationException("Unable to resolve PROPERTYKEY from Name: " + column.Name + ". Provide PropertyAndFormat or CloudColumnId instead");
                case ColumnIdentifierType.Undefined:
                    throw new InvalidOperationException("ColumnIdentifierType is Undefined");
                default:
                    throw new InvalidOperationException($"Unsupported ColumnIdentifierType: {column.DefinedBy}");
            }
        }

        private static bool TryGetPropertyKeyFromName(string name, out ColumnKey pk)
        {
            // Assigned first so the out value is defined on the early false return.
            pk = default(ColumnKey);
            if (string.IsNullOrEmpty(name)) return false;

            try
            {
                var hr = PSGetPropertyKeyFromName(name, out pk);
                // A non-negative HRESULT counts as success.
                return hr >= 0;
            }
            catch
            {
                // Also covers a missing DLL or entry point, which surface as exceptions rather
                // than an HRESULT.
                return false;
            }
        }

        private static readonly Guid CloudFormatId = new Guid(241904402, 12004, 17387, 186, 157, 124, 237, 254, 116, 62, 111);
    }
}

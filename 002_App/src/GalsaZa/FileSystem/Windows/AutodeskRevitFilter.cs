using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GalsaZa.FileSystem;

namespace GalsaZa.FileSystem.Windows
{
    /// <summary>
    /// Detect opened revit file and postpone its update until editing is saved or file is closed.
    /// </summary>    
    public class AutodeskRevitFilter : FileSystemFilter
    {
        /// <summary>
        /// Entries carry no leading dot and must be lower case, because IsRvtFile drops the dot
        /// and lowercases the extension before looking it up here.
        /// </summary>
        public static List<string> Extensions = new List<string>() { "rvt", "rfa", "nwd" };

        /// <summary>
        /// If true, content will be updated once file was closed.
        /// </summary>
        public bool SendContentOnUnlock
        {
            get; set;            
        } = false; 

        /// <summary>
        /// Create Autodesk Revit Filter instance.
        /// </summary>
        public AutodeskRevitFilter()
        {
        }

        /// <inheritdoc/>
        public async override Task<bool> FilterAsync(SyncDirection direction, OperationType operationType, 
            string path, FileSystemItemType itemType, string newPath, IOperationContext operationContext)
        {
            await base.FilterAsync(direction, operationType, path, itemType, newPath, operationContext);

            if(itemType == FileSystemItemType.Folder)
                return false;

            // Either path naming a project or backup file is enough to skip the operation, so a
            // rename onto or away from such a file is held back too.
            if (!string.IsNullOrWhiteSpace(path) && IsRvtFile(path))
                return true;

            if (!string.IsNullOrWhiteSpace(newPath) && IsRvtFile(newPath))
                return true;

            // Only writes and creates are checked for a lock, and against newPath alone, so a
            // locked target defers the upload.
            if ((operationType == OperationType.Write || operationType == OperationType.Create) && FilterHelper.IsLocked(newPath))
                return true;

            return false;
        }

        private static bool IsRvtFile(string path)
        {
            string extension = Path.GetExtension(path);
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(path);

            const string rvtExt = ".rvt";
            const string backupFileSuffix = ".~rvt";

            if (extension.Equals(rvtExt, StringComparison.InvariantCultureIgnoreCase))
                return true; // Project file
            // Backup names put the marker before the last dot, e.g. "model.~rvt.0001.rvt" has base
            // name "model.~rvt.0001".
            if (Extensions.Contains(extension.TrimStart('.').ToLower()) && fileNameWithoutExtension.Contains(backupFileSuffix))
            {
                // The text after the last dot in the base name decides: four digits such as "0001"
                // mark a backup, while "0001_x" (four digits, an underscore, more text) marks
                // central model changes.
                string suffix = fileNameWithoutExtension.Split('.').Last();
                if (suffix.Length == 4 && int.TryParse(suffix, out int num))
                    return true; // Backup file
                if (suffix.Length >= 6 && suffix[4] == '_' && int.TryParse(suffix.Substring(0, 4), out num))
                    return true; // Central model changes     
            }

            return false;
        }
    }
}

using GalsaZa.FileSystem;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace GalsaZa.FileSystem.Windows
{
    /// <summary>
    /// Lock, unlock, LockBy custom application.
    /// </summary>
    public class AutoLockFilter : FileSystemFilter
    {        
        /// <summary>
        /// Hash set of process names to ignore.
        /// </summary>
        public HashSet<string> IgnoreList
        // Set to default values if IgnoreList is not passed to the constructor.        
            = new HashSet<string>(StringComparer.OrdinalIgnoreCase) 
            { 
                "acrord32.exe",
                "AcroRd32.exe",
                "SumatraPDF.exe",
                "WINWORD.EXE",
                "PhotoViewer.dll"
            };

        /// <summary>
        /// Creates filter instance.
        /// </summary>
        /// <param name="ignoreList">Process names to ignore.</param>
        public AutoLockFilter(HashSet<string> ignoreList)
        {
            // Replaces the default names entirely; the set's comparer decides case sensitivity,
            // and a null set throws on the first lock that has a process name.
            this.IgnoreList = ignoreList;
        }

        /// <summary>
        /// Creates filter instance.
        /// </summary>
        /// <remarks>
        /// By default the filter does not lock the file if it is read by one of the applications in the ignore list.
        /// </remarks>
        public AutoLockFilter()
        {
        }

        /// <inheritdoc />
        public async override Task<bool> FilterAsync(SyncDirection direction, OperationType operationType, 
            string path, FileSystemItemType itemType, string newPath, IOperationContext operationContext)
        {
            // Called first so the operation records this filter even when nothing is skipped.
            await base.FilterAsync(direction, operationType, path, itemType, newPath, operationContext);

            if(itemType == FileSystemItemType.Folder)
                return false;

            // Only lock requests are ignored; every other operation from the same viewer passes
            // through.
            if (operationType == OperationType.Lock)
            {
                // A null context, process info or image path leaves processName empty, so the lock
                // goes ahead.
                string processName = Path.GetFileName(operationContext?.ProcessInfo?.ImagePath);
                // Not locking a file if opened by an application in the ignore list.
                if (!string.IsNullOrEmpty(processName) && IgnoreList.Contains(processName))
                    return true;                
            }
            return false;
        }
    }
}

// Stand-in for what Windows does when an application writes to a file of a sync root: a
// placeholder whose content is replaced is no longer in sync, and its content counts as changed
// locally. The README names this stand-in.
using System.IO;
using System.Threading.Tasks;

namespace App.Interop
{
    public static partial class CloudFilesHost
    {
        /// <summary>Writes the content of a file as an application does.</summary>
        public static async Task WriteFileAsync(string path, byte[] content)
        {
            await File.WriteAllBytesAsync(path, content);
            PlaceholderEntry entry = FileSystemState.Get(path, false);
            if (entry != null && entry.IsPlaceholder)
            {
                entry.InSync = false;
                entry.Modified = true;
                entry.Offline = false;
            }
        }
    }
}

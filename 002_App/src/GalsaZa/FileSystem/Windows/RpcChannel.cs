using System.IO;
using System.Security.Principal;
using static Localization.StringTable;


namespace GalsaZa.FileSystem.Windows
{
    /// <summary>
    /// Builds the named-pipe name that client and server processes must compute identically to
    /// reach each other.
    /// </summary>
    public static class RpcChannel
    {
        /// <summary>
        /// The owner SID of the current Windows identity makes the pipe name per user.
        /// </summary>
        private static string FsUserName => WindowsIdentity.GetCurrent().Owner.Value;

        public static bool TryGetChannelName(string userFileSystemPath, out string pipeName)
        {
            if (PlaceholderItem.TryGetSyncRootFileIdByPath(userFileSystemPath, out ulong sourceIdentifier))
            {
                // Restore pipe name saved in a call to GetChannelName()
                pipeName = Path.Combine(FsUserName, sourceIdentifier.ToString());
                // A pipe name only counts as found if that path currently exists, so a stale sync
                // root id alone never yields a name.
                if (File.Exists(DecodedText54() + pipeName))
                {
                    return true;
                }
            }

            // Both failure paths end here, leaving the out value null.
            pipeName = null;
            return false;
        }


        /// <summary>
        /// Gets the channel name, unique to current user.
        /// </summary>
        /// <remarks>This method is used to get identical channel name in client and server processes.</remarks>
        public static string GetChannelName(string userFileSystemPath)
        {
            // Unlike TryGetChannelName, this neither checks that the pipe exists nor catches a
            // failed id lookup.
            ulong sourceIdentifier = PlaceholderItem.GetSyncRootFileIdByPath(userFileSystemPath);
            string pipeName = Path.Combine(FsUserName, sourceIdentifier.ToString());
            return pipeName;
        }

    }

}

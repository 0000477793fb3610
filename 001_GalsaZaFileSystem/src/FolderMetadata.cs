namespace GalsaZa.FileSystem
{
    /// <summary>
    /// Folder metadata trasfer object.
    /// </summary>
    public class FolderMetadata : Metadata, IFolderMetadata
    {
    }
}

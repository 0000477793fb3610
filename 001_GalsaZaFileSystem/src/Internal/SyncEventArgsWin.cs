namespace GalsaZa.FileSystem.Internal
{
    /// <summary>
    /// Used internally and is not supposed to be used by callers.
    /// </summary>
    internal class SyncEventArgsWin
    {
    }
}

namespace GalsaZa.WebDAV.Client.Logger
{
    /// <summary>
    /// Level of a log message.
    /// </summary>
    public enum LogLevel
    {
        Info,
    }
}

using System;
using GalsaZa.WebDAV.Client.Exceptions;
using GalsaZa.WebDAV.Client.Logger;

namespace GalsaZa.WebDAV.Client;

/// <summary>
/// Data for error event.
/// </summary>
public class WebDavErrorEventArgs : EventArgs
{
    /// <summary>
    /// Exception that caused the error.
    /// </summary>
    public WebDavException Exception;

    /// <summary>
    /// Result of handling error.
    /// </summary>
    public WebDavErrorEventResult Result;
}

/// <summary>
/// Data for message event.
/// </summary>
public class WebDavMessageEventArgs : EventArgs
{
    /// <summary>
    /// Log message.
    /// </summary>
    public string Message;

    /// <summary>
    /// Log level.
    /// </summary>
    public LogLevel LogLevel;
}

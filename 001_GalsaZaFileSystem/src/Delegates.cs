namespace GalsaZa.FileSystem
{
    /// <summary>Handles the error event of the engine.</summary>
    public delegate void EngineErrorEventHandler(Engine sender, EngineErrorEventArgs e);

    /// <summary>Handles the message and debug events of the engine.</summary>
    public delegate void EngineMessageEventHandler(Engine sender, EngineMessageEventArgs e);

    /// <summary>Handles a custom property change.</summary>
    public delegate void PropertyChangeEventHandler(Engine sender, PropertyChangeEventArgs e);
}

using System;

namespace GalsaZa.FileSystem
{
    /// <summary>
    /// File system engine. The engine is also the first filter of every operation.
    /// </summary>
    public interface IEngine : IFileSystemFilter, IDisposable
    {
    }
}

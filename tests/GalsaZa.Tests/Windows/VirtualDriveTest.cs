using System;
using System.IO;
using System.Threading.Tasks;
using App.Interop;
using VirtualDrive;

namespace GalsaZa.Tests.Windows
{
    /// <summary>
    /// A remote storage folder and a user folder under the temporary folder, with the example's
    /// engine (examples/VirtualDrive) over them. Everything is removed afterwards, the engine's
    /// store included.
    /// </summary>
    public abstract class VirtualDriveTest : IDisposable
    {
        protected readonly string UserRoot = Path.Combine(Path.GetTempPath(), "galsaza-vd-" + Guid.NewGuid().ToString("N"));
        protected readonly string RemoteRoot;
        protected readonly VirtualEngine Engine;

        protected VirtualDriveTest()
        {
            RemoteRoot = Directory.CreateDirectory(UserRoot + "-remote").FullName;
            Directory.CreateDirectory(UserRoot);
            Engine = new VirtualEngine(null, null, UserRoot, RemoteRoot);
        }

        /// <summary>A path in the user folder.</summary>
        protected string Local(string relativePath) => Path.Combine(UserRoot, relativePath);

        /// <summary>Starts the engine over remote items (a name ending in "/" is a folder) and lists the user folder, as Explorer does when it opens it.</summary>
        protected async Task StartListedAsync(params string[] remoteItems)
        {
            foreach (string item in remoteItems)
            {
                string path = Path.Combine(RemoteRoot, item);
                if (item.EndsWith("/")) Directory.CreateDirectory(path); else File.WriteAllText(path, item);
            }
            await Engine.StartEngineAsync(false);
            await CloudFilesHost.OpenFolderAsync(UserRoot);
        }

        public virtual void Dispose()
        {
            Engine.Dispose();
            // The store is <app data>/<product>/<user folder path>/<version>/<store>.
            Directory.Delete(Path.GetDirectoryName(Path.GetDirectoryName(Engine.FileSystemAccessor.CacheFolder)), true);
            Directory.Delete(UserRoot, true);
            Directory.Delete(RemoteRoot, true);
        }
    }
}

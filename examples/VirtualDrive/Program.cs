using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using App.Interop;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Synchronization;
using GalsaZa.FileSystem.Windows;
using GalsaZa.FileSystem.Windows.Rpc.Client;
using VirtualDrive;

// Keeps a folder in sync with a "remote storage" folder. The stand-in of Windows (stubs/WindowsApi)
// plays the user's part: CloudFilesHost opens folders as Explorer would.
// Usage: dotnet run --project examples/VirtualDrive -- <remote storage folder> <user folder> <licence domain> [licence file]
if (args.Length < 3)
{
    Console.Error.WriteLine("Usage: VirtualDrive <remote storage folder> <user folder> <licence domain> [licence file]");
    return 2;
}
string remoteRoot = Path.GetFullPath(args[0]);
string userRoot = Path.GetFullPath(args[1]);
string license = args.Length > 3 ? File.ReadAllText(args[3]) : null;
Directory.CreateDirectory(userRoot);

using VirtualEngine engine = new VirtualEngine(license, args[2], userRoot, remoteRoot);
engine.StateChanged += (sender, e) => Console.WriteLine($"engine: {e.OldState} -> {e.NewState}");
engine.Error += (sender, e) => Console.WriteLine($"error: {e.Message} {e.SourcePath} {e.Exception?.Message}");

// Start the engine on the user folder, once the licence check lets it.
try
{
    await engine.StartAsync();
}
catch (Exception e)
{
    Console.WriteLine($"start refused: {e.GetType().Name}: {e.Message}");
    return 1;
}

// Opening the user folder lists the remote folder's children as placeholders.
Console.WriteLine($"== Opening {userRoot}");
foreach (string path in await CloudFilesHost.OpenFolderAsync(userRoot))
{
    PlaceholderItem item = engine.Placeholders.GetItem(path);
    string size = File.Exists(path) ? new FileInfo(path).Length.ToString() : "<dir>";
    Console.WriteLine($"{Path.GetFileName(path),-20} {size,8} {item.GetState(),-25} in sync: {item.GetInSync(),-5} remote id: {Encoding.UTF8.GetString(item.GetRemoteStorageItemId())}");
}

string file = Directory.GetFiles(userRoot).FirstOrDefault();
if (file != null)
{
    // Pinning a file brings its content from the remote storage; unpinned, its content is freed.
    string Content() => File.ReadAllText(file).Replace('\0', '.').TrimEnd();
    Console.WriteLine($"== {Path.GetFileName(file)} before pinning: {Content()}");
    CloudFilesHost.SetPinState(file, true);
    await engine.SyncService.Hydration.ProcessAsync(default);
    Console.WriteLine($"== pinned: {Content()}");
    CloudFilesHost.SetPinState(file, false);
    await engine.SyncService.Hydration.ProcessAsync(default);
    Console.WriteLine($"== unpinned: {Content()}");

    // Lock and unlock the remote file; with AutoLock, a file opened for editing is locked
    // until it is closed and the sync service runs.
    ILock remote = (ILock)await engine.GetFileSystemItemAsync(engine.Placeholders.GetItem(file).GetRemoteStorageItemId(), FileSystemItemType.File, null);
    IClientNotifications notifications = engine.ClientNotifications(file);
    Console.WriteLine($"== lock: {(await notifications.LockAsync(LockMode.Manual, default)).Status}, remote lock: {await remote.GetLockModeAsync(null)}");
    Console.WriteLine($"== unlock: {(await notifications.UnlockItemAsync(true, default)).Status}, remote lock: {await remote.GetLockModeAsync(null)}");
    engine.AutoLock = true;
    using (await CloudFilesHost.OpenFileAsync(file, "/usr/bin/editor"))
    {
        Console.WriteLine($"== opened for editing, remote lock: {await remote.GetLockModeAsync(null)}");
    }
    await engine.SyncService.ProcessAsync();
    Console.WriteLine($"== closed, after a sync: remote lock: {await remote.GetLockModeAsync(null)}");
}

// Changes made in the remote storage are announced to the engine and appear in the user folder.
Console.WriteLine("== Changes in the remote storage");
string remoteFile = Path.Combine(remoteRoot, "from-server.txt"), localFile = Path.Combine(userRoot, "from-server.txt");
File.WriteAllText(remoteFile, "made in the remote storage");
Show("created", localFile, await engine.ServerNotifications(userRoot).CreateAsync(new[] { VirtualFileSystemItem.GetMetadata(new FileInfo(remoteFile)) }));
File.AppendAllText(remoteFile, ", then changed");
Show("updated", localFile, await engine.ServerNotifications(localFile).UpdateAsync(VirtualFileSystemItem.GetMetadata(new FileInfo(remoteFile))));
string renamedFile = Path.Combine(remoteRoot, "renamed.txt");
File.Move(remoteFile, renamedFile);
localFile = Path.Combine(userRoot, "renamed.txt");
Show("renamed", localFile, await engine.ServerNotifications(Path.Combine(userRoot, "from-server.txt")).MoveToAsync(VirtualFileSystemItem.GetId(remoteRoot), "renamed.txt", null));
File.Delete(renamedFile);
Show("deleted", localFile, await engine.ServerNotifications(localFile).DeleteAsync());

// In its pooling mode the sync service asks the remote storage for the changes since the
// sync token it saved, applies them and saves the new token.
remoteFile = Path.Combine(remoteRoot, "polled.txt");
File.WriteAllText(remoteFile, "found by polling");
engine.ChangeLog.Add(new ChangedItem(Change.Changed, VirtualFileSystemItem.GetMetadata(new FileInfo(remoteFile))));
engine.SyncService.IncomingSyncMode = IncomingSyncMode.Pooling;
Show("polled", Path.Combine(userRoot, "polled.txt"), await engine.SyncService.ProcessAsync());

// A shell extension logs into the running engine over RPC, on the channel of the sync root.
engine.Message += (sender, e) => { if (e.ComponentName == "ShellExtension") Console.WriteLine($"message from {e.ComponentName}: {e.Message} {e.SourcePath}"); };
new GrpcClient(RpcChannel.GetChannelName(userRoot), "ShellExtension").Logger.LogMessage("hello from a shell extension", userRoot);

// Local changes reach the remote storage. Each change is made as a user or an application
// makes it, and the remote storage folder is printed after it.
string notes = Path.Combine(userRoot, "notes.txt");
string saved = Path.Combine(Path.GetTempPath(), $"vd-{Guid.NewGuid():N}.txt");
File.WriteAllText(saved, "first version");
File.Move(saved, notes);
// The folder watcher sees the new file; the engine creates it remotely and makes it a placeholder.
for (int i = 0; i < 100 && !(PlaceholderItem.IsPlaceholder(notes) && engine.Placeholders.GetItem(notes).GetInSync()); i++) await Task.Delay(100);
PrintRemote("created notes.txt");

await CloudFilesHost.WriteFileAsync(notes, Encoding.UTF8.GetBytes("second version"));
// The outgoing sync (on its interval, here on demand) uploads the changed file.
await engine.SyncService.ProcessAsync();
PrintRemote("changed notes.txt");

string renamed = Path.Combine(userRoot, "renamed.txt");
await CloudFilesHost.RenameAsync(notes, renamed);
PrintRemote("renamed notes.txt to renamed.txt");

await CloudFilesHost.DeleteAsync(renamed);
PrintRemote("deleted renamed.txt");

// Stop the engine.
await engine.StopAsync();
return 0;

static void Show(string change, string path, OperationResult result)
{
    string state = File.Exists(path) ? $"{new FileInfo(path).Length} bytes" : "not in the user folder";
    Console.WriteLine($"{change,-8} {result.Status,-10} {Path.GetFileName(path),-20} {state}");
}

void PrintRemote(string title)
{
    Console.WriteLine($"== {title}; the remote storage holds:");
    foreach (string path in Directory.GetFileSystemEntries(remoteRoot, "*", SearchOption.AllDirectories).Order())
    {
        Console.WriteLine($"  {Path.GetRelativePath(remoteRoot, path)}{(File.Exists(path) ? ": " + File.ReadAllText(path).TrimEnd() : "/")}");
    }
}

// Stand-in for what Windows does when a user or an application works with a file of a sync root:
// opening it (content fetched from the engine, the engine told of the open and of the close) and
// pinning it (Explorer's "always keep on this device" / "free up space"). The README names this stand-in.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using App.Reflection;
using GalsaZa.FileSystem.Windows;

namespace App.Interop
{
    public static partial class CloudFilesHost
    {
        /// <summary>
        /// What opening an item does: the content of a file that is not on the disk, or the children
        /// of a folder that are not listed yet, are fetched from the connected engine.
        /// </summary>
        internal static void Hydrate(string path) => HydrateAsync(path).GetAwaiter().GetResult();

        private static async Task HydrateAsync(string path)
        {
            PlaceholderEntry entry = FileSystemState.Get(path, false);
            if (entry == null || !entry.IsPlaceholder || !entry.Offline) return;
            await RaiseAsync(Directory.Exists(path) ? CldApi.CF_CALLBACK_TYPE.FetchPlaceholders : CldApi.CF_CALLBACK_TYPE.FetchData, path, null);
        }

        /// <summary>
        /// Pins (true), unpins (false) or clears the pin state of an item, as Explorer does; the
        /// engine's hydration sync brings or frees the content.
        /// </summary>
        public static void SetPinState(string path, bool? pinned)
        {
            FileSystemState.Get(path, true).Pinned = pinned;
        }

        /// <summary>
        /// Opens a file for editing as the application at <paramref name="imagePath"/> does: content
        /// not on the disk is fetched first, the engine is told of the open, and disposing the
        /// returned stream closes the file and tells the engine of the close.
        /// </summary>
        public static async Task<FileStream> OpenFileAsync(string path, string imagePath)
        {
            await HydrateAsync(path);
            OpenedFile file = new OpenedFile(path, imagePath);
            await RaiseWithProcessAsync(CldApi.CF_CALLBACK_TYPE.NotifyFileOpenCompletion, file.Name, imagePath);
            return file;
        }

        private static async Task RaiseWithProcessAsync(CldApi.CF_CALLBACK_TYPE type, string path, string imagePath)
        {
            ProcessInfo process = new ProcessInfo { StructSize = (uint)Marshal.SizeOf<ProcessInfo>(), ProcessId = (uint)Environment.ProcessId, ImagePath = imagePath };
            IntPtr pointer = Marshal.AllocHGlobal(Marshal.SizeOf<ProcessInfo>());
            Marshal.StructureToPtr(process, pointer, false);
            try
            {
                await RaiseAsync(type, path, null, pointer);
            }
            finally
            {
                Marshal.DestroyStructure<ProcessInfo>(pointer);
                Marshal.FreeHGlobal(pointer);
            }
        }

        /// <summary>A file an application holds open; others may read it.</summary>
        private class OpenedFile : FileStream
        {
            private readonly string imagePath;
            private bool closed;

            public OpenedFile(string path, string imagePath) : base(path, FileMode.Open, FileAccess.ReadWrite, FileShare.Read)
            {
                this.imagePath = imagePath;
            }

            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                if (disposing && !closed)
                {
                    closed = true;
                    RaiseWithProcessAsync(CldApi.CF_CALLBACK_TYPE.NotifyFileCloseCompletion, Name, imagePath).GetAwaiter().GetResult();
                }
            }
        }
    }
}

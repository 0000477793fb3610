using System;
using System.IO;
using System.Threading.Tasks;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows;
using Localization;
using Xunit;

namespace GalsaZa.Tests.Windows
{
    /// <summary>Each filter's own rules, called as the engine calls them.</summary>
    public class FilterTests : VirtualDriveTest
    {
        // A folder outside the temporary and local application data folders, which count as local resource folders.
        private readonly string elsewhere = Path.Combine(Path.GetPathRoot(Path.GetTempPath()), "galsaza-not-local-resources");

        private static Task<bool> Filter(IFileSystemFilter filter, OperationType operation, string path, string newPath = null, IOperationContext context = null, FileSystemItemType type = FileSystemItemType.File, SyncDirection direction = SyncDirection.Outgoing)
            => filter.FilterAsync(direction, operation, path, type, newPath, context ?? new WindowsOperationContextBase(null, null));

        private class Process : IProcessInfo
        {
            public uint ProcessId => 1;
            public string ImagePath { get; set; }
        }

        [Fact]
        public async Task RevitSkipsProjectAndBackupFilesAndWritesOntoALockedFile()
        {
            AutodeskRevitFilter filter = new AutodeskRevitFilter();
            Assert.True(await Filter(filter, OperationType.Update, Local("model.rvt")));
            Assert.False(await Filter(filter, OperationType.Update, Local("model.rvt"), type: FileSystemItemType.Folder));
            Assert.True(await Filter(filter, OperationType.Update, Local("family.~rvt.0001.rfa")));
            Assert.True(await Filter(filter, OperationType.Update, Local("family.~rvt.0001_ab.nwd")));
            Assert.False(await Filter(filter, OperationType.Update, Local("family.rfa")));
            Assert.True(await Filter(filter, OperationType.Move, Local("a.txt"), Local("model.rvt")));

            string target = Local("family.rfa");
            File.WriteAllText(target, "x");
            Assert.False(await Filter(filter, OperationType.Write, Local("b.txt"), target));
            using (File.Open(target, FileMode.Open, FileAccess.ReadWrite, FileShare.Read))
            {
                Assert.True(await Filter(filter, OperationType.Write, Local("b.txt"), target));
                Assert.False(await Filter(filter, OperationType.Update, Local("b.txt"), target));
            }
        }

        [Fact]
        public async Task AutoCadHidesLockNamesHoldsContentWhileALockFileExistsAndMovesIntoLocalResources()
        {
            AutoCadFilter filter = new AutoCadFilter();
            string drawing = Local("plan.dwg");
            string lockName = Local(StringTable.DecodedText232() + "plan");
            Assert.True(await Filter(filter, OperationType.Create, lockName));
            Assert.True(await Filter(filter, OperationType.Move, drawing, lockName));
            Assert.False(await Filter(filter, OperationType.Create, lockName, type: FileSystemItemType.Folder));

            Assert.False(await Filter(filter, OperationType.Unlock, drawing));
            File.WriteAllText(Path.ChangeExtension(drawing, StringTable.DecodedText234()), "");
            Assert.True(await Filter(filter, OperationType.Unlock, drawing));
            // Content updates are held back only with SendContentOnUnlock.
            Assert.False(await Filter(filter, OperationType.Update, drawing));
            filter.SendContentOnUnlock = true;
            Assert.True(await Filter(filter, OperationType.Update, drawing));
            Assert.True(await Filter(filter, OperationType.Create, drawing));

            Assert.True(await Filter(filter, OperationType.Move, drawing, Path.Combine(Path.GetTempPath(), "plan.dwg")));
            Assert.False(await Filter(filter, OperationType.Move, drawing, Path.Combine(elsewhere, "plan.dwg")));
        }

        [Fact]
        public async Task InDesignHoldsUnlockWhileItsLockFileIsBesideTheDocument()
        {
            AdobeInDesignFilter filter = new AdobeInDesignFilter();
            string document = Local("book.indd");
            Assert.False(await Filter(filter, OperationType.Unlock, document));
            File.WriteAllText(Local(StringTable.DecodedText270() + "book." + StringTable.DecodedText225()), "");
            Assert.True(await Filter(filter, OperationType.Unlock, document));
            Assert.False(await Filter(filter, OperationType.Update, document));
            Assert.False(await Filter(filter, OperationType.Unlock, Local("other.indd")));
            // The lock of "book" is not one of "boo", whose name begins that of "book".
            Assert.False(await Filter(filter, OperationType.Unlock, Local("boo.indd")));
        }

        [Fact]
        public async Task InventorHidesTemporaryNamesButNotContentOfALockedFile()
        {
            AutodeskInventorFilter filter = new AutodeskInventorFilter { SendContentOnUnlock = true };
            Assert.True(await Filter(filter, OperationType.Create, Local("part" + StringTable.DecodedText239() + ".ipt")));
            string part = Local("part.ipt");
            File.WriteAllText(Path.ChangeExtension(part, StringTable.DecodedText234()), "");
            Assert.False(await Filter(filter, OperationType.Update, part));
            Assert.False(await Filter(filter, OperationType.Unlock, part));
        }

        [Fact]
        public async Task AutoLockSkipsOnlyLocksByAnIgnoredProcess()
        {
            AutoLockFilter filter = new AutoLockFilter();
            string file = Local("a.docx");
            WindowsOperationContextBase viewer = new WindowsOperationContextBase(null, null) { ProcessInfo = new Process { ImagePath = "/opt/viewer/SumatraPDF.exe" } };
            WindowsOperationContextBase editor = new WindowsOperationContextBase(null, null) { ProcessInfo = new Process { ImagePath = "/opt/editor/editor.exe" } };
            Assert.True(await Filter(filter, OperationType.Lock, file, context: viewer));
            Assert.Same(filter, viewer.Filter);
            Assert.False(await Filter(filter, OperationType.Lock, file, context: editor));
            Assert.False(await Filter(filter, OperationType.Update, file, context: viewer));
            Assert.False(await Filter(filter, OperationType.Lock, file, context: new WindowsOperationContextBase(null, null)));
            Assert.False(await Filter(new AutoLockFilter(new System.Collections.Generic.HashSet<string>()), OperationType.Lock, file, context: viewer));
        }

        [Fact]
        public async Task ErrorStatusSkipsReadsOfItemsInErrorUnlessInSyncAndAllowed()
        {
            string file = Local("a.txt");
            File.WriteAllText(file, "a");
            await PlaceholderItem.CreatePlaceholderAsync(file, Engine.FileSystemAccessor, FileSystemItemType.File, new byte[] { 1 });
            ErrorStatusFilter filter = new ErrorStatusFilter();
            ErrorStatusFilter updateInSync = new ErrorStatusFilter(true);
            Assert.False(await Filter(filter, OperationType.Read, file, direction: SyncDirection.Incoming));

            PlaceholderItem.SetErrorStatus(file, true);
            Assert.True(await Filter(filter, OperationType.Read, file, direction: SyncDirection.Incoming));
            Assert.False(await Filter(filter, OperationType.Write, file, direction: SyncDirection.Incoming));
            Assert.False(await Filter(updateInSync, OperationType.Read, file, direction: SyncDirection.Incoming));
            Assert.True(await Filter(updateInSync, OperationType.Read, file, direction: SyncDirection.Outgoing));
            Engine.Placeholders.GetItem(file).SetInSync(false);
            Assert.True(await Filter(updateInSync, OperationType.Read, file, direction: SyncDirection.Incoming));
        }
    }
}

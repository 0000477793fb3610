using System;
using System.Collections.Generic;
using System.Linq;
using App.ColumnBridge;
using Localization;
using GalsaZa.FileSystem.Windows.Explorer;
using Stubs.ExplorerWindow;
using Xunit;

namespace GalsaZa.Explorer.Tests
{
    public class ExplorerWindowAdapterTests
    {
        private static readonly Guid Format = new Guid("b725f130-47ef-101a-a5f1-02608c9eebac");
        private static readonly ColumnKey Pinned = new ColumnKey(new Guid(Messages.aG()), 10);
        private static readonly Guid CloudFormat = new Guid(241904402, 12004, 17387, 186, 157, 124, 237, 254, 116, 62, 111);
        private readonly ExplorerWindow window = new ExplorerWindow();
        private readonly ExplorerWindowAdapter adapter;

        public ExplorerWindowAdapterTests()
        {
            adapter = new ExplorerWindowAdapter(window);
        }

        private ShellView View => window.Browser.View;

        private static ColumnListItem Column(int propId) => new ColumnListItem(Format, propId);

        private static ColumnKey Key(int propId) => new ColumnKey(Format, (uint)propId);

        [Fact]
        public void PathComesFromTheLocationUrlElseFromTheFolderItem()
        {
            window.Navigate("file:///tmp/drive/a%20b");
            Assert.Equal("/tmp/drive/a b", adapter.Path);

            window.Navigate("shell:::{0}");
            window.V = new Document { v = new Folder { W = new FolderItem { w = @"C:\Drive\sub" } } };
            Assert.Equal(@"C:\Drive\sub", adapter.Path);
        }

        [Fact]
        public void SetColumnsPutsThePinnedColumnFirstAndDropsDuplicatesHiddenAndUnresolvedNames()
        {
            ColumnListItem hidden = Column(7);
            hidden.Visibility = ColumnVisibility.Hidden;

            ColumnOperationResult result = adapter.TrySetColumns(new[] { Column(4), Column(5), Column(4), new ColumnListItem("prop:System.Kind"), hidden, null, new ColumnListItem(9) });

            Assert.Equal(ColumnOperationStatus.Success, result.Status);
            Assert.Equal(new[] { Pinned, Key(4), Key(5), new ColumnKey(CloudFormat, 9) }, View.Columns);
        }

        [Fact]
        public void GetColumnsLeavesOutThePinnedColumn()
        {
            adapter.TrySetColumns(new[] { Column(4), Column(5) });

            ColumnOperationResult result = adapter.TryGetColumns(out IReadOnlyCollection<ColumnListItem> columns);

            Assert.Equal(ColumnOperationStatus.Success, result.Status);
            Assert.Equal(new[] { Column(4), Column(5) }, columns);
        }

        [Fact]
        public void AddColumnsAppendsOnlyTheNewOnes()
        {
            View.SetColumns(new[] { Key(4), Key(5) }, 2);

            ColumnOperationResult result = adapter.TryAddColumns(new[] { Column(5), Column(6) });

            Assert.Equal(ColumnOperationStatus.Success, result.Status);
            Assert.Equal(new[] { Key(4), Key(5), Pinned, Key(6) }, View.Columns);
        }

        [Fact]
        public void ViewModeIsSetAndReadBack()
        {
            Assert.Equal(ColumnOperationStatus.Success, adapter.TrySetViewMode(FolderViewMode.Tile).Status);

            adapter.TryGetViewMode(out FolderViewMode mode);

            Assert.Equal(FolderViewMode.Tile, mode);
        }

        [Fact]
        public void SortIsSetOnOneColumnAndTheColumnAndItsDirectionReadBack()
        {
            Assert.Equal(ColumnOperationStatus.Success, adapter.TrySetSort(Column(4), false).Status);
            Assert.Equal(Key(4), View.Sort.Single().Key);

            ColumnOperationResult result = adapter.TryGetSort(out ColumnListItem sortBy, out bool asc);

            Assert.Equal(ColumnOperationStatus.Success, result.Status);
            Assert.Equal(Column(4), sortBy);
            Assert.False(asc);
        }

        [Fact]
        public void SortByAColumnThatCannotBeResolvedFails()
        {
            ColumnOperationResult noColumn = adapter.TrySetSort(null, true);
            ColumnOperationResult unresolved = adapter.TrySetSort(new ColumnListItem("prop:System.Kind"), true);

            Assert.Equal(Messages.ab(), noColumn.Message);
            Assert.Equal(ColumnOperationStatus.Failed, unresolved.Status);
            Assert.StartsWith(Messages.ar(), unresolved.Message);
            Assert.Empty(View.Sort);
        }

        [Fact]
        public void RefreshRefreshesTheView()
        {
            Assert.Equal(ColumnOperationStatus.Success, adapter.TryRefresh().Status);
            Assert.Equal(1, View.RefreshCount);
        }

        [Fact]
        public void AFailingCallReportsFailureWithItsMessage()
        {
            ColumnOperationResult refused = adapter.TrySetViewMode((FolderViewMode)99);
            window.Browser.View = null;
            ColumnOperationResult noView = adapter.TryRefresh();
            ColumnOperationResult noBrowser = new ExplorerWindowAdapter(new object()).TryRefresh();

            Assert.Equal(ColumnOperationStatus.Failed, refused.Status);
            Assert.Equal(Messages.aN(), refused.Message);
            Assert.Equal(Messages.af(), noView.Message);
            Assert.Equal(Messages.ae(), noBrowser.Message);
        }

        [Fact]
        public void ADisposedAdapterRefuses()
        {
            adapter.Dispose();

            Assert.Null(adapter.Path);
            Assert.Equal(Messages.X(), adapter.TryRefresh().Message);
            Assert.Equal(ColumnOperationStatus.Failed, adapter.TrySetColumns(new[] { Column(4) }).Status);
            Assert.Equal(0, View.RefreshCount);
            Assert.Empty(View.Columns);
        }
    }
}

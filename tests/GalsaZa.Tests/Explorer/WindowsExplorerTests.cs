using System;
using System.Reflection;
using System.Threading.Tasks;
using App.ColumnBridge;
using Localization;
using GalsaZa.FileSystem;
using GalsaZa.FileSystem.Windows.Explorer;
using Stubs.ExplorerWindow;
using Xunit;

namespace GalsaZa.Tests.Explorer
{
    // Shell.Application is not on this machine, so WindowsExplorer finds no windows itself: the
    // stand-in window is handed to the registration that its window enumeration would call.
    public class WindowsExplorerTests
    {
        private readonly WindowsExplorer explorer = new WindowsExplorer(@"C:\Drive\", new NullLogger());

        private bool Register(ExplorerWindow window) =>
            (bool)typeof(WindowsExplorer).GetMethod("RegisterWebBrowserEvent", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(explorer, new object[] { window });

        private static bool IsPathWithinRoot(string path, string root) =>
            (bool)typeof(WindowsExplorer).GetMethod("IsPathWithinRoot", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { path, root });

        [Fact]
        public async Task NavigationUnderTheRootRaisesNavigationAndListing()
        {
            var navigation = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            var listing = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            explorer.FolderNavigation += (sender, path) => navigation.TrySetResult(path);
            explorer.FolderListing += (sender, path) => listing.TrySetResult(path);
            var window = new ExplorerWindow();

            Assert.True(Register(window));
            window.Navigate(@"C:\Drive\sub");

            Assert.Equal(@"C:\Drive\sub", await navigation.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.Equal(@"C:\Drive\sub", await listing.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void OnlyWindowsHostedByExplorerAreRegistered()
        {
            Assert.False(Register(new ExplorerWindow { FullName = @"C:\Program Files\Viewer\viewer.exe" }));
        }

        [Fact]
        public void APathIsUnderTheRootOnlyAtASeparator()
        {
            Assert.True(IsPathWithinRoot(@"C:\Drive", @"C:\Drive"));
            Assert.True(IsPathWithinRoot(@"c:\drive\Sub\x", @"C:\Drive"));
            Assert.True(IsPathWithinRoot(@"\\?\C:\Drive\sub", @"C:\Drive"));
            Assert.False(IsPathWithinRoot(@"C:\Drive2\sub", @"C:\Drive"));
            Assert.False(IsPathWithinRoot(null, @"C:\Drive"));
        }

        [Fact]
        public void AnAdapterCallThatThrowsReportsAnError()
        {
            // This host has no COM interop, so the adapter's first COM call throws.
            ColumnOperationResult result = new ExplorerWindowAdapter(new ExplorerWindow()).TryRefresh();

            Assert.Equal(ColumnOperationStatus.Exception, result.Status);
            Assert.Equal(Messages.aE(), result.Message);
            Assert.IsType<PlatformNotSupportedException>(result.Exception);
        }

        private sealed class NullLogger : ILogger
        {
            public string ComponentName => nameof(NullLogger);

            public ILogger CreateLogger(string componentName) => this;

            public void LogError(string message, string sourcePath = null, string targetPath = null, Exception ex = null, IOperationContext operationContext = null, IMetadata metadata = null, int callerLineNumber = 0, string callerMemberName = null, string callerFilePath = null) { }

            public void LogMessage(string message, string sourcePath = null, string targetPath = null, IOperationContext operationContext = null, IMetadata metadata = null, int callerLineNumber = 0, string callerMemberName = null, string callerFilePath = null) { }

            public void LogDebug(string message, string sourcePath = null, string targetPath = null, IOperationContext operationContext = null, IMetadata metadata = null, int callerLineNumber = 0, string callerMemberName = null, string callerFilePath = null) { }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using GalsaZa.FileSystem;
using Xunit;

namespace GalsaZa.Tests.Core
{
    public class EngineTests
    {
        [Fact]
        public async Task LifecycleRaisesStateChangedAndRefusesIllegalMoves()
        {
            TestEngine engine = new TestEngine();
            List<string> moves = new List<string>();
            engine.StateChanged += (sender, e) => moves.Add(e.OldState + ">" + e.NewState + ":" + sender.State);

            await engine.StartAsync();
            InvalidOperationException twice = await Assert.ThrowsAsync<InvalidOperationException>(() => engine.StartAsync());
            Assert.Equal(string.Format(Resources.IllegalStateTransition, EngineState.Starting, EngineState.Running), twice.Message);
            await engine.StopAsync();
            await Assert.ThrowsAsync<InvalidOperationException>(() => engine.StopAsync());

            Assert.Equal(new[] { "Stopped>Starting:Starting", "Starting>Running:Running", "Running>Stopped:Stopped" }, moves);
        }

        [Fact]
        public async Task DisposeStopsARunningEngine()
        {
            TestEngine engine = new TestEngine();
            await engine.StartAsync();
            engine.Dispose();
            Assert.Equal(EngineState.Stopped, engine.State);
            engine.Dispose();
        }

        [Fact]
        public void RiseErrorReportsTheCallerAndRethrowsOnlyWhenAsked()
        {
            TestEngine engine = new TestEngine();
            List<EngineErrorEventArgs> errors = new List<EngineErrorEventArgs>();
            engine.Error += (sender, e) => errors.Add(e);
            IOException fault = new IOException("disk");

            engine.RiseError("failed", "/a", "/b", fault);
            engine.ThrowExceptions = true;
            Assert.Same(fault, Assert.Throws<IOException>(() => engine.RiseError("again", ex: fault)));
            engine.RiseError("no exception to rethrow");

            Assert.Equal(3, errors.Count);
            Assert.Equal(nameof(RiseErrorReportsTheCallerAndRethrowsOnlyWhenAsked), errors[0].CallerMemberName);
            Assert.EndsWith("EngineTests.cs", errors[0].CallerFilePath);
            Assert.True(errors[0].CallerLineNumber > 0);
            Assert.Equal(Resources.ComponentNameEngine, errors[0].ComponentName);
            Assert.Equal(("/a", "/b"), (errors[0].SourcePath, errors[0].TargetPath));
        }

        [Fact]
        public void LoggersRaiseEngineEventsUnderTheirComponentName()
        {
            TestEngine engine = new TestEngine();
            List<string> events = new List<string>();
            engine.Error += (sender, e) => events.Add("error " + e.ComponentName + " " + e.Message + " " + e.Exception.Message);
            engine.Message += (sender, e) => events.Add("message " + e.ComponentName + " " + e.Message);
            engine.Debug += (sender, e) => events.Add("debug " + e.ComponentName + " " + e.Message);

            ILogger child = engine.CreateLogger("Child");
            engine.Logger.LogError("e", ex: new Exception("x"));
            child.LogMessage("m");
            child.CreateLogger("Grandchild").LogDebug("d");

            Assert.Equal(new[] { "error Engine e x", "message Child m", "debug Grandchild d" }, events);
            Assert.Equal("Child", child.ComponentName);
        }
    }
}

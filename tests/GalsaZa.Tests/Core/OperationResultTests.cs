using System;
using GalsaZa.FileSystem;
using Xunit;

namespace GalsaZa.Tests.Core
{
    public class OperationResultTests
    {
        [Fact]
        public void SettersMoveBetweenSuccessAndFailure()
        {
            OperationResult result = new OperationResult(OperationStatus.Failed, 4, "start");
            Assert.False(result.IsSuccess);
            Assert.True(result.SetSucess(2).IsSuccess);
            Assert.Null(result.Message);

            InvalidOperationException ex = new InvalidOperationException();
            result.SetException(ex, "boom");
            Assert.Equal((OperationStatus.Exception, 2L, "boom"), (result.Status, result.Count, result.Message));
            Assert.Same(ex, result.Exception);
            Assert.Equal(OperationStatus.Filtered, result.SetFiltered(null).Status);
            Assert.Equal("boom", result.Message);
            Assert.Equal(OperationStatus.NotFound, result.SetFailed(OperationStatus.NotFound).Status);
        }

        [Fact]
        public void MergeSumsCountsAndKeepsTheFailure()
        {
            OperationResult result = OperationResult.Success(3);
            OperationResult failed = new OperationResult(OperationStatus.Locked, 2, "locked");
            failed.History.Add(OperationResult.Success(1));

            result.Merge(failed);
            result.Merge(OperationResult.Success(1, "ok"));

            Assert.Equal((OperationStatus.Locked, 6L, "locked"), (result.Status, result.Count, result.Message));
            Assert.Single(result.History);
        }

        [Fact]
        public void AddResultKeepsTheHighestCountAndTheFirstFailure()
        {
            OperationResult parent = OperationResult.Success(0);
            parent.AddResult(OperationResult.Success(3));
            parent.AddResult(new OperationResult(OperationStatus.Conflict, 2, "first") { AfterEventFired = true });
            parent.AddResult(new OperationResult(OperationStatus.InUse, 9, "second"));

            Assert.Equal((OperationStatus.Conflict, 3L, "first", true), (parent.Status, parent.Count, parent.Message, parent.AfterEventFired));
            Assert.Equal(3, parent.History.Count);
        }
    }
}

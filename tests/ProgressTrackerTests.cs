/*
 * Follows a ProgressTracker through a split sub-operation and then a sliced one, checking progress
 * and the chain of operation types as each level finishes.
 */
using System.Linq;
using DynamicLoadingKit;
using Xunit;

namespace GridStreaming.Tests
{
    public class ProgressTrackerTests
    {
        const DLKOperationType Root = DLKOperationType.Loading_World_Cells;
        const DLKOperationType Split = DLKOperationType.Initializing_Worlds;
        const DLKOperationType Sliced = DLKOperationType.Initializing_Components;

        [Fact]
        public void ProgressReachesOneThroughSplitAndSlicedSubOperations()
        {
            ProgressTracker tracker = new ProgressTracker(Root);
            tracker.CreateSubOperationBySplittingCurrentOperation(2, Split);      // .5 an iteration
            tracker.CreateSubOperationBySlicingCurrentOperation(4, .4f, Sliced);  // .2 of the first .5
            Assert.Equal(new[] { Root, Split, Sliced }, tracker.OperationChain.ToArray());

            for (int i = 0; i < 4; i++)
                tracker.Iterate();
            // Four iterations finish the sliced part, 0.4 of the first half: 0.4 × 0.5 = 0.2.
            // Sliced then leaves the chain.
            Assert.Equal(.2f, tracker.Progress, 4);
            Assert.Equal(new[] { Root, Split }, tracker.OperationChain.ToArray());

            // The next iteration closes the first half, for 0.5.
            tracker.Iterate();
            Assert.Equal(.5f, tracker.Progress, 4);
            tracker.Iterate();
            Assert.Equal(1f, tracker.Progress, 4);
            // Both halves of Split end at progress 1, but Root still needs its own Iterate before
            // IsComplete is true and the chain is empty.
            Assert.False(tracker.IsComplete);

            tracker.Iterate();
            Assert.True(tracker.IsComplete);
            Assert.Equal(1f, tracker.Progress);
            Assert.Empty(tracker.OperationChain);
        }
    }
}

/*
 * Checks three execution controllers by calling ShouldStartExecuting and ShouldContinueExecuting
 * from a probe's Update during one engine frame, collecting each answer and comparing the list
 * after the frame ends. On<T> puts the probe and the controller on the same new object. Frame
 * swaps in the probe's callback, runs one frame with the chosen number of FixedUpdates, requires
 * that nothing was logged as an error, and returns the answers. Wait makes real time pass between
 * questions, and each wait exceeds its limit by 0.02 s so timing noise does not flip an answer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using DynamicLoadingKit;
using UnityEngine;
using Xunit;

namespace GridStreaming.Tests
{
    /// <summary>A probe's Update asks the controller mid-frame, as the World does; answers are checked after the frame.</summary>
    public class ExecutionControllerTests : EngineTest
    {
        public sealed class Probe : MonoBehaviour
        {
            /// <summary>
            /// A field rather than a fixed method, so each Frame call can install its own body on
            /// the same probe.
            /// </summary>
            internal Action onUpdate;
            private void Update() { if (onUpdate != null) onUpdate(); }
        }

        /// <summary>
        /// Polls a Stopwatch with 1 ms sleeps, so it returns after at least the given time,
        /// possibly a little later.
        /// </summary>
        static void Wait(double seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < seconds) Thread.Sleep(1);
        }

        static T On<T>(out Probe probe) where T : ExecutionController
        {
            GameObject host = new GameObject("Controller");
            probe = host.AddComponent<Probe>();
            return host.AddComponent<T>();
        }

        /// <summary>
        /// fixedUpdates defaults to 1; 0 imitates a frame whose rate is above the fixed step rate.
        /// </summary>
        static bool[] Frame(Probe probe, Action<List<bool>> body, int fixedUpdates = 1)
        {
            List<bool> answers = new List<bool>();
            probe.onUpdate = () => body(answers);
            EngineHost.RunFrame(fixedUpdates);
            // An error logged during the frame fails the test even when every answer matches.
            Assert.Empty(EngineHost.LoggedErrors);
            return answers.ToArray();
        }

        [Fact]
        public void TimeSlicedGoesOnUntilTheSliceHasPassedSinceTheLastStart()
        {
            var controller = On<TimeSlicedExecutionController>(out Probe probe);
            controller.TimeSlice = .05;
            // Start opens a slice (true), continuing inside it is true, after 0.07 s past a 0.05 s
            // slice continuing is false, and a new start (true) restarts the slice, so continuing
            // is true again.
            Assert.Equal(new[] { true, true, false, true, true }, Frame(probe, a =>
            {
                a.Add(controller.ShouldStartExecuting());
                a.Add(controller.ShouldContinueExecuting());
                Wait(.07);
                a.Add(controller.ShouldContinueExecuting());
                a.Add(controller.ShouldStartExecuting());
                a.Add(controller.ShouldContinueExecuting());
            }));
        }

        [Fact]
        public void FrameRateDependentStopsPastTheFrameTimeLimitUntilTheSuspensionLimitOrTheNextFrame()
        {
            var controller = On<FrameRateDependentExecutionController>(out Probe probe);
            controller.FrameTimeLimit = .05;
            controller.SuspensionFrameLimit = 2;
            // After 0.07 s against a 0.05 s frame limit, continuing is false. The four starts then
            // give false, false, true, false: with SuspensionFrameLimit 2, two refusals let the
            // third start through, and the fourth is refused again.
            Assert.Equal(new[] { true, true, false, false, false, true, false }, Frame(probe, a =>
            {
                a.Add(controller.ShouldStartExecuting());
                a.Add(controller.ShouldContinueExecuting());
                Wait(.07);
                a.Add(controller.ShouldContinueExecuting());
                for (int i = 0; i < 4; i++) a.Add(controller.ShouldStartExecuting());
            }));
            // A new frame resets the frame time, so starting is allowed again.
            Assert.Equal(new[] { true }, Frame(probe, a => a.Add(controller.ShouldStartExecuting())));

            // A frame that runs no FixedUpdate (frame rate above the fixed step rate) is limited too.
            Assert.Equal(new[] { true, false }, Frame(probe, a =>
            {
                a.Add(controller.ShouldStartExecuting());
                Wait(.07);
                a.Add(controller.ShouldContinueExecuting());
            }, fixedUpdates: 0));
        }

        [Fact]
        public void FrameRateDependentTimeSlicedTimesEachSliceFromItsStartAndStartsOnlyEarlyInTheFrame()
        {
            var controller = On<FrameRateDependentTimeSlicedExecutionController>(out Probe probe);
            controller.ExecutionStartFrameTimeLimit = .5;
            controller.TimeSlice = .05;
            controller.SuspensionFrameLimit = 1;
            // The slice ends after 0.07 s (false), but the frame is only about 0.07 s old, below
            // the 0.5 s start limit, so a new start and a continue both give true. After 0.5 s
            // more the frame is about 0.57 s old, so a start is refused. With SuspensionFrameLimit
            // 1, the next start is allowed.
            Assert.Equal(new[] { true, false, true, true, false, true }, Frame(probe, a =>
            {
                a.Add(controller.ShouldStartExecuting());
                Wait(.07);
                a.Add(controller.ShouldContinueExecuting());
                a.Add(controller.ShouldStartExecuting());
                a.Add(controller.ShouldContinueExecuting());
                Wait(.5);
                a.Add(controller.ShouldStartExecuting());
                a.Add(controller.ShouldStartExecuting());
            }));
            Assert.Equal(new[] { true }, Frame(probe, a => a.Add(controller.ShouldStartExecuting())));

            // A frame that runs no FixedUpdate (frame rate above the fixed step rate) is sliced too.
            Assert.Equal(new[] { true, false }, Frame(probe, a =>
            {
                a.Add(controller.ShouldStartExecuting());
                Wait(.07);
                a.Add(controller.ShouldContinueExecuting());
            }, fixedUpdates: 0));
        }
    }
}

/*
 * Measures how many frames the streaming world needs to load a 6x6 two-LOD grid around the player
 * and then follow a one-cell move, under different execution controllers. FramesToStartAndMove
 * builds a fresh scene on each call and returns the total frame count for both phases. With<T>
 * produces the configure callback that attaches a controller, sets its limit and hands it to the
 * world. The facts compare these counts: a near-zero limit against a limit of 10, and a controller
 * that never lets a frame continue against no controller at all.
 */
using DynamicLoadingKit;
using UnityEngine;
using Xunit;

namespace GridStreaming.Tests
{
    public class TimeSlicingTests : EngineTest
    {
        /// <summary>The frames a start and then a move take, checking that every cell loads each time.</summary>
        static int FramesToStartAndMove(System.Action<TestScene> configure)
        {
            // Each assertion calls this twice, so the host is cleared first and the two runs do
            // not share scenes or cells.
            EngineHost.Reset();
            foreach (string group in new[] { "Near", "Far" })
                TestScene.RegisterScenes(group, 6, 6);
            WorldGridBase grid = TestScene.Grid(6, 6, 10f, TestScene.LOD("Near"), TestScene.LOD("Far"));
            TestScene scene = TestScene.Build(grid, TestScene.RingPattern(1, 1), new Vector3(25, 0, 25), configure);
            int frames = 0;
            foreach (Vector3 position in new[] { new Vector3(25, 0, 25), new Vector3(35, 0, 25) })
            {
                scene.player.transform.position = position;
                int start = frames;
                // Runs at least two frames after each move and then until the world is idle. The
                // cap keeps a world that stays busy from hanging the run. frames is not reset
                // between positions, so the result covers both phases.
                do { EngineHost.RunFrame(); frames++; } while ((scene.world.IsBusy || frames - start < 2) && frames < 100000);
                Assert.Equal(25, scene.Cells().Count);
                // The player's column is worked out from x: 25 gives (int)(2.5 + 1) = 3, so
                // Near_3_3 is expected; 35 gives (int)4.5 = 4, so Near_4_3 is expected. The key is
                // row 3 and that column.
                Assert.Equal("Near_" + (int)(position.x / 10 + 1) + "_3", scene.CellObjectNames()[(3, (int)(position.x / 10 + 1))]);
            }
            return frames;
        }

        /// <summary>
        /// The limit is written by field name, so limitField must match the field on T exactly.
        /// </summary>
        static System.Action<TestScene> With<T>(string limitField, double limit) where T : ExecutionController
        {
            return s =>
            {
                T controller = s.worldObject.AddComponent<T>();
                TestScene.Set(controller, limitField, limit);
                // The controller has no effect until it is assigned to the world's
                // executionController field.
                TestScene.Set(s.world, "executionController", controller);
            };
        }

        [Fact]
        public void ASmallLimitSpreadsLoadingOverMoreFramesThanALargeOne()
        {
            Assert.True(FramesToStartAndMove(With<TimeSlicedExecutionController>("timeSlice", 1e-9)) > FramesToStartAndMove(With<TimeSlicedExecutionController>("timeSlice", 10)));
            Assert.True(FramesToStartAndMove(With<FrameRateDependentExecutionController>("frameTimeLimit", 1e-9)) > FramesToStartAndMove(With<FrameRateDependentExecutionController>("frameTimeLimit", 10)));
        }

        [Fact]
        public void WithoutAControllerTheWorldRunsOneStepPerFrame()
        {
            int oneStepAFrame = FramesToStartAndMove(s =>
            {
                // With proceed false and start left true, the world may begin a step each frame
                // but never continue within that frame. The assertion below expects this to take
                // exactly as many frames as a world built without a controller.
                WorldStreamingTests.SwitchExecutionController controller = s.worldObject.AddComponent<WorldStreamingTests.SwitchExecutionController>();
                controller.proceed = false;
                TestScene.Set(s.world, "executionController", controller);
            });
            Assert.Equal(oneStepAFrame, FramesToStartAndMove(null));
        }
    }
}

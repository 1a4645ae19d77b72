/*
 * Covers World.ResetWorld, which re-centres the world on a chosen cell and moves the player by the
 * same amount, here from (65,0,65) to (5,0,5). With the default strategy the loaded objects are
 * kept and shifted; with DuplicateWorld they are replaced at the shifted positions. RecordingUser
 * logs how a registered IWorldUser is polled and told: the reset waits until every user reports
 * ready, then runs the slow completion callback before the origin change. Renaming an LOD's group
 * and starting an active grid from saved state are checked on the same 8x8 setup.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DynamicLoadingKit;
using UnityEngine;
using Xunit;

namespace GridStreaming.Tests
{
    public class WorldResetTests : EngineTest
    {
        /// <summary>Records what the World asks and tells it; not ready while notReadyAnswers remain.</summary>
        sealed class RecordingUser : IWorldUser
        {
            internal readonly List<string> calls = new List<string>();
            /// <summary>
            /// IsReadyForWorldReset post-decrements this, so a value of 3 answers not ready three
            /// times (3, 2, 1) and then ready at 0.
            /// </summary>
            internal int notReadyAnswers;
            internal Vector3 shift;
            internal GridLayer layer;
            internal bool layerActivatedWhenToldSlow;

            /// <summary>
            /// Returning false makes the world use the coroutine OnWorldResetCompleteSlow rather
            /// than OnWorldResetCompleteFast.
            /// </summary>
            public bool UseFastOnWorldResetMethod { get { return false; } }
            public void OnWorldDestroyed() { calls.Add("destroyed"); }
            public bool IsReadyForWorldReset() { calls.Add("ready?"); return notReadyAnswers-- <= 0; }
            public void OnOriginCellsChanged(ReadOnlyArray<Cell> newOriginCells) { calls.Add("origin " + newOriginCells[0].Row + "," + newOriginCells[0].Column); }
            public void OnWorldResetCompleteFast(Vector3 shiftAmount, ReadOnlyArray<Cell> newOriginCells, ReadOnlyArray<Cell> endlessGridIndexAdjustments) { calls.Add("fast"); }

            public IEnumerator<YieldInstruction> OnWorldResetCompleteSlow(Vector3 shiftAmount, ReadOnlyArray<Cell> newOriginCells, ReadOnlyArray<Cell> endlessGridIndexAdjustments)
            {
                shift = shiftAmount;
                if (layer != null)
                    layerActivatedWhenToldSlow = layer.AreAllWorldCellsActivated;
                calls.Add("slow");
                yield break;
            }
        }

        static TestScene BuildOn8x8(Vector3 playerPosition, System.Action<TestScene> configure = null)
        {
            // The Distant group is registered up front so a renamed LOD has scenes to load.
            foreach (string group in new[] { "Near", "Far", "Distant" })
                TestScene.RegisterScenes(group, 8, 8);
            WorldGridBase grid = TestScene.Grid(8, 8, 10f, TestScene.LOD("Near"), TestScene.LOD("Far"));
            return TestScene.Build(grid, TestScene.RingPattern(1, 1), playerPosition, configure);
        }

        static Dictionary<(int row, int column), GameObject> Objects(TestScene scene)
        {
            return scene.Cells().ToDictionary(p => p.Key, p => p.Value.GetCellObjectBelongingToCell(1));
        }

        [Fact]
        public void AShiftResetMovesTheLoadedObjectsAndThePlayerAndKeepsTheCells()
        {
            // At x and z 65 with 10-unit cells, the player stands in one-based cell (7,7).
            TestScene scene = BuildOn8x8(new Vector3(65, 0, 65));
            scene.RunUntilIdle();
            Dictionary<(int row, int column), GameObject> before = Objects(scene);
            Dictionary<(int, int), Vector3> positions = before.ToDictionary(p => p.Key, p => p.Value.transform.position);

            // Making cell (7,7) the origin shifts everything by -(7 - 1) * 10 = -60 on x and z.
            scene.world.ResetWorld(7, 7, 1);
            scene.RunUntilIdle();

            Dictionary<(int row, int column), GameObject> after = Objects(scene);
            Assert.Equal(before.Keys.OrderBy(k => k), after.Keys.OrderBy(k => k));
            Vector3 shift = new Vector3(-60, 0, -60);
            foreach (var cell in after)
            {
                // The very same instance is kept, so the objects were moved rather than reloaded.
                Assert.Same(before[cell.Key], cell.Value);
                Assert.Equal(positions[cell.Key] + shift, cell.Value.transform.position);
                // CellPosition now counts from the new origin: (7,7) is at 0 and (7,5) at x -20.
                Assert.Equal(new Vector3((cell.Key.column - 7) * 10, 0, (cell.Key.row - 7) * 10), scene.Cells()[cell.Key].CellPosition);
            }
            Assert.Equal(new Vector3(5, 0, 5), scene.player.transform.position);

            // The player's cell is now worked out from the new origin, so a move streams as before.
            scene.MovePlayerTo(new Vector3(-5, 0, 5));
            // x -5 lies where 55 lay before the shift, so the player is in column 6 and column 5
            // is within Near range.
            Assert.Equal("Near_5_7", scene.CellObjectNames()[(7, 5)]);
            Assert.Empty(EngineHost.LoggedErrors);
        }

        [Fact]
        public void ADuplicationResetReplacesTheObjectsAtTheShiftedPositions()
        {
            TestScene scene = BuildOn8x8(new Vector3(65, 0, 65), s => TestScene.Set(s.world, "worldResetStrategy", WorldResetStrategy.DuplicateWorld));
            scene.RunUntilIdle();
            Dictionary<(int row, int column), GameObject> before = Objects(scene);
            Dictionary<(int, int), string> names = scene.CellObjectNames();
            // Users are told between the phases, while the new cells still wait for activation.
            RecordingUser user = new RecordingUser { layer = scene.world[0], layerActivatedWhenToldSlow = true };
            scene.world.Register(user);

            scene.world.ResetWorld(7, 7, 1);
            scene.RunUntilIdle();

            Assert.False(user.layerActivatedWhenToldSlow);
            Assert.True(scene.world[0].AreAllWorldCellsActivated);

            Dictionary<(int row, int column), GameObject> after = Objects(scene);
            Assert.Equal(names, scene.CellObjectNames());
            // DuplicateWorld destroys every original object.
            Assert.All(before.Values, old => Assert.True(old == null));
            foreach (var cell in after)
                Assert.Equal(new Vector3((cell.Key.column - 7) * 10, 0, (cell.Key.row - 7) * 10), cell.Value.transform.position);
            Assert.Equal(new Vector3(5, 0, 5), scene.player.transform.position);
        }

        [Fact]
        public void AUserThatIsNotReadyHoldsTheResetBackThenIsToldInOrder()
        {
            TestScene scene = BuildOn8x8(new Vector3(65, 0, 65));
            scene.RunUntilIdle();
            RecordingUser user = new RecordingUser { notReadyAnswers = 3 };
            scene.world.Register(user);
            GameObject cellObject = scene.Cells()[(7, 7)].GetCellObjectBelongingToCell(1);

            scene.world.ResetWorld(7, 7, 1);
            // Registering the same user three times during the wait still yields one notification.
            // The user is never polled for readiness, as its calls show.
            RecordingUser registeredWhileWaiting = new RecordingUser();
            for (int i = 0; i < 3; i++)
            {
                EngineHost.RunFrame();
                scene.world.Register(registeredWhileWaiting);
            }
            // Three frames in, the not-ready user is still holding the reset, so the object has
            // not moved.
            Assert.Equal(new Vector3(60, 0, 60), cellObject.transform.position);

            scene.RunUntilIdle();
            // There are three refusals and one acceptance, and the slow callback comes before the
            // origin change.
            Assert.Equal(new[] { "ready?", "ready?", "ready?", "ready?", "slow", "origin 7,7" }, user.calls);
            Assert.Equal(new[] { "slow", "origin 7,7" }, registeredWhileWaiting.calls);
            Assert.Equal(new Vector3(-60, 0, -60), user.shift);
            Assert.Equal(Vector3.zero, cellObject.transform.position);
        }

        [Fact]
        public void RenamingAnLODsGroupReloadsItsObjectsUnderTheNewName()
        {
            TestScene scene = BuildOn8x8(new Vector3(35, 0, 35), s => TestScene.Set(s.layer, "cellListeners", null));
            scene.RunUntilIdle();
            List<GameObject> farObjects = Objects(scene).Values.Where(o => o.name.StartsWith("Far_")).ToList();

            // The LOD's 16 objects are destroyed and reloaded from the Distant group.
            scene.world.ChangeGroupNameOfLOD(1, 2, "Distant");
            scene.RunUntilIdle();

            Dictionary<(int row, int column), string> names = scene.CellObjectNames();
            // The 5x5 block around cell (4,4) holds 25 cells, of which 9 are Near, leaving 16 for
            // the renamed LOD.
            Assert.Equal(16, names.Values.Count(n => n.StartsWith("Distant_")));
            Assert.Equal(9, names.Values.Count(n => n.StartsWith("Near_")));
            Assert.Equal("Distant_2_2", names[(2, 2)]);
            Assert.All(farObjects, old => Assert.True(old == null));
            Assert.Empty(EngineHost.LoggedErrors);
        }

        [Fact]
        public void AnActiveGridStartedFromItsSavedStateLoadsAroundTheSavedInnerArea()
        {
            // A fresh directory per run keeps files saved by other runs from being read.
            EngineHost.PersistentDataPath = Path.Combine(Path.GetTempPath(), "grid-streaming-tests-" + System.Guid.NewGuid());
            System.Action<TestScene> withStateManager = s =>
            {
                BinarySerializerPersistentStateManager manager = s.worldObject.AddComponent<BinarySerializerPersistentStateManager>();
                TestScene.Set(manager, "fileName", "active-grid.bin");
                TestScene.Set(s.activeGrid, "persistentStateManager", manager);
            };
            // The player stands in column 6, row 3 when the state is saved.
            TestScene saved = BuildOn8x8(new Vector3(55, 0, 25), withStateManager);
            saved.RunUntilIdle();
            saved.activeGrid.activeGridLayerStates[0].monitorInnerAreaBoundaries = false;
            saved.activeGrid.SaveState();

            EngineHost.Reset();
            // The player starts at cell (1,1), but saved state should override that position.
            TestScene restarted = BuildOn8x8(new Vector3(5, 0, 5), s =>
            {
                withStateManager(s);
                TestScene.Set(s.activeGrid, "startFromSavedState", true);
            });
            restarted.RunUntilIdle();

            Dictionary<(int row, int column), string> names = restarted.CellObjectNames();
            Assert.Equal(25, names.Count);
            Assert.Equal("Near_6_3", names[(3, 6)]);
            // The load centres on the saved cell (3,6), giving rows 1 to 5 and columns 4 to 8, and
            // nothing around the player's actual start.
            Assert.False(names.ContainsKey((1, 1)));
        }
    }
}

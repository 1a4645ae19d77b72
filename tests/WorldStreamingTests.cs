/*
 * Core streaming checks on a 6x6 grid with a Near LOD for the 3x3 block around the player and a
 * Far LOD for the ring beyond. They cover the first load, moves that add, remove and swap LOD of
 * cells, listener notifications, endless-axis wrapping, bounded edges, destroying the world at any
 * frame of a move, and execution controller gating. Expected gives the object name a cell should
 * have. RecordingListener, LODRecordingListener and SwitchExecutionController are test doubles the
 * facts attach through each scene's configure callback.
 */
using System.Collections.Generic;
using System.Linq;
using DynamicLoadingKit;
using UnityEngine;
using Xunit;

namespace GridStreaming.Tests
{
    public class WorldStreamingTests : EngineTest
    {
        /// <summary>Records the 1-based endless cells it is told about.</summary>
        public sealed class RecordingListener : CellListener
        {
            internal readonly List<(int row, int column)> added = new List<(int, int)>();
            internal readonly List<(int row, int column)> removed = new List<(int, int)>();

            public override IEnumerator<YieldInstruction> OnCellsAdded(ReadOnlyList<WorldCell> cells, bool areCellsActive, int batchNumber, int totalBatchesToExpect)
            {
                foreach (WorldCell cell in cells)
                    added.Add((cell.CellOnEndlessGrid.Row, cell.CellOnEndlessGrid.Column));
                yield break;
            }

            /// <summary>
            /// The single-frame callback records too, so cells are counted whichever path the layer
            /// uses.
            /// </summary>
            public override void OnCellsAddedInSingleFrame(ReadOnlyList<WorldCell> cells, bool areCellsActive, int batchNumber, int totalBatchesToExpect)
            {
                foreach (WorldCell cell in cells)
                    added.Add((cell.CellOnEndlessGrid.Row, cell.CellOnEndlessGrid.Column));
            }

            public override IEnumerator<YieldInstruction> OnCellsRemoved(ReadOnlyList<WorldCell> cells, bool areCellsActive, int batchNumber, int totalBatchesToExpect)
            {
                foreach (WorldCell cell in cells)
                    removed.Add((cell.CellOnEndlessGrid.Row, cell.CellOnEndlessGrid.Column));
                yield break;
            }
        }

        /// <summary>Lets the World start only when allowed, and go on within a frame only when allowed.</summary>
        public sealed class SwitchExecutionController : ExecutionController
        {
            /// <summary>
            /// start gates whether the world begins work at all, and proceed gates whether it goes
            /// on within the same frame.
            /// </summary>
            internal bool start = true, proceed = true;
            public override bool ShouldStartExecuting() { return start; }
            public override bool ShouldContinueExecuting() { return proceed; }
        }

        static TestScene BuildOn6x6(Vector3 playerPosition, System.Action<TestScene> configure = null)
        {
            TestScene.RegisterScenes("Near", 6, 6);
            TestScene.RegisterScenes("Far", 6, 6);
            WorldGridBase grid = TestScene.Grid(6, 6, 10f, TestScene.LOD("Near"), TestScene.LOD("Far"));
            return TestScene.Build(grid, TestScene.RingPattern(1, 1), playerPosition, configure);
        }

        /// <summary>
        /// Near is within a Chebyshev distance of 1 and the name puts the column first. With the
        /// player at (3,3), row 2, column 4 gives max(1,1) = 1, so "Near_4_2". Row 1, column 5
        /// gives max(2,2) = 2, so "Far_5_1".
        /// </summary>
        static string Expected(int row, int column, int playerRow, int playerColumn)
        {
            bool near = System.Math.Max(System.Math.Abs(row - playerRow), System.Math.Abs(column - playerColumn)) <= 1;
            return (near ? "Near_" : "Far_") + column + "_" + row;
        }

        [Fact]
        public void StartLoadsThePatternAroundThePlayerPositionedParentedAndActive()
        {
            // At (25,0,25) the player is in cell (3,3), so rows and columns 1 to 5 load.
            TestScene scene = BuildOn6x6(new Vector3(25, 0, 25));
            scene.RunUntilIdle();

            Dictionary<(int row, int column), WorldCell> cells = scene.Cells();
            Assert.Equal(25, cells.Count);
            for (int row = 1; row <= 5; row++)
                for (int column = 1; column <= 5; column++)
                {
                    WorldCell cell = cells[(row, column)];
                    GameObject chunk = cell.GetCellObjectBelongingToCell(1);
                    Assert.Equal(Expected(row, column, 3, 3), chunk.name);
                    // Cells are placed at (column - 1) * 10 on x and (row - 1) * 10 on z.
                    Assert.Equal(new Vector3((column - 1) * 10, 0, (row - 1) * 10), chunk.transform.position);
                    Assert.True(chunk.activeSelf);
                    // The direct parent may be an intermediate group object, so only the topmost
                    // ancestor is compared with the world.
                    Assert.Same(scene.worldObject.transform, Root(chunk.transform.parent));
                    Assert.Equal(scene.worldObject.scene, chunk.scene);
                }
            Assert.Empty(EngineHost.LoggedErrors);
        }

        static Transform Root(Transform transform)
        {
            while (transform.parent != null) transform = transform.parent;
            return transform;
        }

        [Fact]
        public void MoveLoadsEnteringCellsDestroysLeavingOnesAndSwapsLODs()
        {
            // A layer with no cell listener list.
            TestScene scene = BuildOn6x6(new Vector3(25, 0, 25), s => TestScene.Set(s.layer, "cellListeners", null));
            scene.RunUntilIdle();
            Dictionary<(int row, int column), WorldCell> before = scene.Cells();
            // Column 1 falls out of range when the player moves to column 4.
            GameObject leaving = before[(3, 1)].GetCellObjectBelongingToCell(1);
            GameObject staying = before[(3, 3)].GetCellObjectBelongingToCell(1);

            scene.MovePlayerTo(new Vector3(35, 0, 25));

            Dictionary<(int row, int column), string> names = scene.CellObjectNames();
            Assert.Equal(25, names.Count);
            for (int row = 1; row <= 5; row++)
                for (int column = 2; column <= 6; column++)
                    Assert.Equal(Expected(row, column, 3, 4), names[(row, column)]);
            Assert.True(leaving == null);
            // A cell whose LOD does not change keeps its object.
            Assert.Same(staying, scene.Cells()[(3, 3)].GetCellObjectBelongingToCell(1));
            Assert.Equal("Far_2_3", names[(3, 2)]);
            // Column 2 is now two columns away and so drops to Far, while column 5 is one away and
            // rises to Near.
            Assert.Equal("Near_5_3", names[(3, 5)]);
            // Column 6, row 3 is placed at (6 - 1) * 10, (3 - 1) * 10.
            Assert.Equal(new Vector3(50, 0, 20), scene.Cells()[(3, 6)].GetCellObjectBelongingToCell(1).transform.position);
            Assert.Empty(EngineHost.LoggedErrors);
        }

        /// <summary>The started 6x6 scene, with a recording listener on its layer.</summary>
        static TestScene BuildWithListener(out RecordingListener listener)
        {
            // C# does not allow an out parameter inside a lambda, so the listener is caught in a
            // local and copied out afterwards.
            RecordingListener recording = null;
            TestScene scene = BuildOn6x6(new Vector3(25, 0, 25), s =>
            {
                recording = s.worldObject.AddComponent<RecordingListener>();
                TestScene.Set(s.layer, "cellListeners", new CellListener[] { recording });
            });
            scene.RunUntilIdle();
            listener = recording;
            return scene;
        }

        [Fact]
        public void ListenersHearAddedAndRemovedCells()
        {
            TestScene scene = BuildWithListener(out RecordingListener listener);
            Assert.Equal(25, listener.added.Count);
            // The first load's 25 cells are cleared so that only the move's cells are compared.
            listener.added.Clear();

            scene.MovePlayerTo(new Vector3(35, 0, 25));

            Assert.Equal(Enumerable.Range(1, 5).Select(r => (r, 6)).OrderBy(c => c), listener.added.OrderBy(c => c));
            // Only column 6 is added and column 1 removed; the LOD swaps in columns 2 and 5 do not
            // appear in either list.
            Assert.Equal(Enumerable.Range(1, 5).Select(r => (r, 1)).OrderBy(c => c), listener.removed.OrderBy(c => c));
        }

        /// <summary>Records the LOD and object of each cell removed, LOD transitions included.</summary>
        public sealed class LODRecordingListener : CellListener
        {
            internal readonly List<(int lod, string name)> removed = new List<(int, string)>();

            public override IEnumerator<YieldInstruction> OnCellsRemoved(ReadOnlyList<WorldCell> cells, bool areCellsActive, int batchNumber, int totalBatchesToExpect)
            {
                foreach (WorldCell cell in cells)
                    removed.Add((cell.LevelOfDetail, cell.GetCellObjectBelongingToCell(1).name));
                yield break;
            }
        }

        [Fact]
        public void ACellLeftByAnLODChangeIsHeardWithTheLODOfItsObject()
        {
            LODRecordingListener listener = null;
            TestScene scene = BuildOn6x6(new Vector3(25, 0, 25), s =>
            {
                listener = s.worldObject.AddComponent<LODRecordingListener>();
                // LOD transitions must be reported too, so that swapped-out cells reach
                // OnCellsRemoved.
                TestScene.Set(listener, "ignoreLODTransitions", false);
                TestScene.Set(s.layer, "cellListeners", new CellListener[] { listener });
            });
            scene.RunUntilIdle();

            scene.MovePlayerTo(new Vector3(35, 0, 25));

            Assert.Contains((2, "Far_5_3"), listener.removed);
            // Far_5_3 left at LOD 2 when it rose to Near, and Near_2_3 left at LOD 1 when it
            // dropped to Far.
            Assert.Contains((1, "Near_2_3"), listener.removed);
            Assert.All(listener.removed, r => Assert.StartsWith(r.lod == 1 ? "Near_" : "Far_", r.name));
        }

        [Fact]
        public void AJumpOnAnEndlessAxisGivesEachCellItsOwnWorldCellAndObject()
        {
            TestScene scene = BuildOn6x6(new Vector3(25, 0, 25), s =>
            {
                GridValues<bool> endless = new GridValues<bool>();
                TestScene.Set(endless, "columnValue", true);
                TestScene.Set(s.world, "endlessAxes", endless);
            });
            scene.RunUntilIdle();

            scene.MovePlayerTo(new Vector3(55, 0, 25));
            // After the second move the player is in column 7, so columns 5 to 9 load. With 6
            // columns, column 9 takes its scenes from (9 - 1) % 6 + 1 = 3.
            scene.MovePlayerTo(new Vector3(65, 0, 25));

            Dictionary<(int row, int column), WorldCell> cells = scene.Cells();
            Assert.Equal(25, cells.Values.Distinct().Count());
            foreach (var cell in cells)
                Assert.Equal(Expected(cell.Key.row, cell.Key.column, 3, 7).Replace("_" + cell.Key.column + "_", "_" + ((cell.Key.column - 1) % 6 + 1) + "_"), cell.Value.GetCellObjectBelongingToCell(1).name);
            List<GameObject> roots = new List<GameObject>();
            scene.worldObject.scene.GetRootGameObjects(roots);
            // No cell object is left behind as a stray scene root.
            Assert.Equal(new[] { "Player", "World" }, roots.Select(r => r.name).OrderBy(n => n));
            Assert.Empty(EngineHost.LoggedErrors);
        }

        [Fact]
        public void APlayerAtTheEdgeOfABoundedGridLoadsNoCellOutsideIt()
        {
            TestScene scene = BuildOn6x6(new Vector3(5, 0, 5));
            scene.RunUntilIdle();

            // The 5x5 pattern around cell (1,1) reaches past the grid's edge, so only the 3x3 part
            // inside it loads.
            Assert.Equal(
                new[] { (1, 1), (1, 2), (1, 3), (2, 1), (2, 2), (2, 3), (3, 1), (3, 2), (3, 3) },
                scene.Cells().Keys.OrderBy(c => c).ToArray());
        }

        [Fact]
        public void AnEndlessAxisWrapsToTheFirstRowsScenes()
        {
            TestScene.RegisterScenes("Near", 4, 4);
            WorldGridBase grid = TestScene.Grid(4, 4, 10f, TestScene.LOD("Near"));
            TestScene scene = TestScene.Build(grid, TestScene.RingPattern(1, 0), new Vector3(35, 0, 35), s =>
            {
                GridValues<bool> endless = new GridValues<bool>();
                TestScene.Set(endless, "rowValue", true);
                TestScene.Set(s.world, "endlessAxes", endless);
            });
            scene.RunUntilIdle();

            Dictionary<(int row, int column), WorldCell> cells = scene.Cells();
            // The player is in cell (4,4). Rows wrap, so rows 3 to 5 load, but column 5 does not
            // exist, leaving 3 rows of 2 columns.
            Assert.Equal(6, cells.Count);
            GameObject pastLastRow = cells[(5, 4)].GetCellObjectBelongingToCell(1);
            Assert.Equal("Near_4_1", pastLastRow.name);
            // Row 5 reuses row 1's scene but is placed at its own endless position, z = (5 - 1) *
            // 10.
            Assert.Equal(new Vector3(30, 0, 40), pastLastRow.transform.position);
            Assert.False(cells.ContainsKey((4, 5)));
        }

        [Fact]
        public void DestroyingTheWorldRemovesEveryCellAndTellsItsUsers()
        {
            TestScene scene = BuildWithListener(out RecordingListener listener);
            List<GameObject> chunks = scene.Cells().Values.Select(c => c.GetCellObjectBelongingToCell(1)).ToList();

            Object.Destroy(scene.worldObject);

            Assert.All(chunks, chunk => Assert.True(chunk == null));
            Assert.Equal(25, listener.removed.Count);
            Assert.Null(TestScene.Get<World>(scene.activeGrid, "world"));
            // The world must clear the active grid's link to it and unregister from the loader.
            Assert.Empty(TestScene.Get<Registry<CellObjectLoaderUser>>(scene.loader, "registeredUsers").RegistrantEntries());

            // Cells at an LOD whose cell object type is None have nothing to detach.
            EngineHost.Reset();
            // No scenes are registered for this world, since this LOD loads no objects.
            scene = TestScene.Build(TestScene.Grid(6, 6, 10f, TestScene.LOD("Near", CellObjectType.None)), TestScene.RingPattern(1, 0), new Vector3(25, 0, 25));
            scene.RunUntilIdle();
            Assert.Equal(9, scene.Cells().Count);

            Object.Destroy(scene.worldObject);

            Assert.Empty(EngineHost.LoggedErrors);
        }

        [Fact]
        public void DestroyingTheWorldAtAnyFrameOfAMoveDestroysEveryAttachedObjectAndTellsItsUsers()
        {
            // Each pass rebuilds the world and destroys it one frame later into the move. The loop
            // ends at the first frame count where the move is already finished.
            for (int frames = 1; ; frames++)
            {
                EngineHost.Reset();
                TestScene scene = BuildOn6x6(new Vector3(25, 0, 25), s => TestScene.Set(s.world.HierarchyOrganizer, "rootOption", 0));
                scene.RunUntilIdle();
                // The player jumps to column 5, row 4, which is two columns and one row away, so
                // many cells change at once.
                scene.player.transform.position = new Vector3(45, 0, 35);
                for (int frame = 0; frame < frames; frame++)
                    EngineHost.RunFrame();
                if (!scene.world.IsBusy)
                    break;
                List<GameObject> attached = new List<GameObject>();
                scene.worldObject.scene.GetRootGameObjects(attached);
                // What remains are the cell objects attached at this frame, and each must be gone
                // once the world is destroyed.
                attached.RemoveAll(o => o == scene.worldObject || o == scene.player);

                Object.Destroy(scene.worldObject);

                Assert.NotEmpty(attached);
                // The message names the surviving object and the frame, to pin down where in the
                // move it leaked.
                Assert.All(attached, o => Assert.True(o == null, o.name + " after " + frames + " frames"));
                Assert.Empty(EngineHost.LoggedErrors);
                Assert.Null(TestScene.Get<World>(scene.activeGrid, "world"));
            }
        }

        [Fact]
        public void TheWorldWaitsWhileItsExecutionControllerSaysStop()
        {
            SwitchExecutionController controller = null;
            TestScene scene = BuildOn6x6(new Vector3(25, 0, 25), s =>
            {
                controller = s.worldObject.AddComponent<SwitchExecutionController>();
                TestScene.Set(s.world, "executionController", controller);
            });
            // The callback passed to Build has already run, so this switches the controller off
            // before any further frame.
            controller.start = false;
            for (int i = 0; i < 10; i++)
                EngineHost.RunFrame();
            // After ten frames nothing has loaded, not even the player's own cell.
            Assert.Null(GameObject.Find("Near_3_3"));

            controller.start = true;
            scene.RunUntilIdle();
            Assert.Equal(25, scene.Cells().Count);
        }
    }
}

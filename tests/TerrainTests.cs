/*
 * Checks that terrain cells get neighbour links and terrain settings after the first load and
 * after a move. BuildTerrainScene registers 6x6 scenes for two terrain groups, each root holding
 * an inactive 10x10 Terrain, and builds a 6x6 grid with a ring pattern of the given sizes around
 * (25, 0, 25). AssertNeighbours is the shared check. Cell neighbours must equal the loaded
 * adjacent cells, and a terrain's own neighbour links must point only to adjacent terrains that
 * share its grouping ID.
 */
using System.Collections.Generic;
using DynamicLoadingKit;
using UnityEngine;
using Xunit;

namespace GridStreaming.Tests
{
    public class TerrainTests : EngineTest
    {
        static TestScene BuildTerrainScene(int nearRings, int farRings, System.Action<TestScene> configure)
        {
            foreach (string group in new[] { "NearTerrain", "FarTerrain" })
                TestScene.RegisterScenes(group, 6, 6, root =>
                {
                    // The terrain's X and Z sizes match the 10-unit cells.
                    root.AddComponent<Terrain>().size = new Vector3(10, 0, 10);
                    root.SetActive(false);
                });
            WorldGridBase grid = TestScene.Grid(6, 6, 10f, TestScene.LOD("NearTerrain", CellObjectType.Unity_Terrain), TestScene.LOD("FarTerrain", CellObjectType.Unity_Terrain));
            return TestScene.Build(grid, TestScene.RingPattern(nearRings, farRings), new Vector3(25, 0, 25), configure);
        }

        /// <summary>
        /// Each loaded cell's neighbours are its loaded adjacent cells, its terrain is the one in its
        /// object, and AutoConnect linked that terrain to the adjacent terrains of its group.
        /// </summary>
        static void AssertNeighbours(TestScene scene)
        {
            Dictionary<(int row, int column), WorldCell> cells = scene.Cells();
            // Gives null for positions with no loaded cell, which is what edge cells should report
            // as neighbours.
            WorldCellWithTerrain At(int row, int column) => cells.TryGetValue((row, column), out WorldCell c) ? (WorldCellWithTerrain)c : null;
            foreach (KeyValuePair<(int row, int column), WorldCell> pair in cells)
            {
                WorldCellWithTerrain cell = Assert.IsType<WorldCellWithTerrain>(pair.Value);
                (int row, int column) = pair.Key;
                Assert.Same(cell.GetCellObjectBelongingToCell(1).GetComponent<Terrain>(), cell.Terrain);
                Assert.Same(At(row, column - 1), cell.LeftNeighbor);
                Assert.Same(At(row, column + 1), cell.RightNeighbor);
                // Top is the next row up and Bottom the row below; Left and Right step by column.
                Assert.Same(At(row + 1, column), cell.TopNeighbor);
                Assert.Same(At(row - 1, column), cell.BottomNeighbor);
                // A neighbour's terrain counts only when its grouping ID matches; otherwise the
                // link is expected to be null.
                Terrain Linked(WorldCellWithTerrain n) => n != null && n.Terrain.groupingID == cell.Terrain.groupingID ? n.Terrain : null;
                Terrain terrain = cell.Terrain;
                Assert.Equal((Linked(cell.LeftNeighbor), Linked(cell.TopNeighbor), Linked(cell.RightNeighbor), Linked(cell.BottomNeighbor)),
                    (terrain.leftNeighbor, terrain.topNeighbor, terrain.rightNeighbor, terrain.bottomNeighbor));
            }
        }

        [Fact]
        public void TerrainCellsAreNeighbouredAfterAStartAndAMove()
        {
            TestScene scene = BuildTerrainScene(1, 0, null);
            scene.RunUntilIdle();
            // 9 is the 3x3 block of one near ring with no far ring.
            Assert.Equal(9, scene.Cells().Count);
            AssertNeighbours(scene);

            // Column 2 leaves: the cells of column 3 lose their left neighbours.
            scene.MovePlayerTo(new Vector3(35, 0, 25));
            Assert.Equal(9, scene.Cells().Count);
            AssertNeighbours(scene);
            Assert.Empty(EngineHost.LoggedErrors);
        }

        [Fact]
        public void AnLODOverridesTerrainSettingsWinOverTheLayersAndTheLayersOverTheWorlds()
        {
            TestScene scene = BuildTerrainScene(1, 1, s =>
            {
                // The World's ID 1 is overridden by the layer's ID 3, and LOD 2 overrides that
                // again with ID 5.
                TestScene.Set(s.world, "terrainGroupingID", 1);
                TestScene.Set(s.layer, "overrideTerrainSettings", true);
                TestScene.Set(s.layer, "setTerrainNeighbors", true);
                TestScene.Set(s.layer, "terrainGroupingID", 3);
                LODOverride far = new LODOverride { lod = 2, overrideTerrainSettings = true, setTerrainNeighbors = true, terrainGroupingID = 5 };
                TestScene.Set(s.layer, "lodOverrides", new[] { far });
            });
            scene.RunUntilIdle();

            Dictionary<(int row, int column), WorldCell> cells = scene.Cells();
            Assert.Equal(25, cells.Count);
            // (3, 3) is the player's cell at LOD 1 and takes the layer's ID 3. (1, 1) is two rings
            // out at LOD 2 and takes 5.
            Terrain near = ((WorldCellWithTerrain)cells[(3, 3)]).Terrain, farTerrain = ((WorldCellWithTerrain)cells[(1, 1)]).Terrain;
            Assert.True(near.allowAutoConnect);
            Assert.Equal(3, near.groupingID);
            Assert.True(farTerrain.allowAutoConnect);
            Assert.Equal(5, farTerrain.groupingID);
            // Near and far terrains have different IDs, so they are expected to be unlinked where
            // they meet.
            AssertNeighbours(scene);

            // Cells whose LOD changes keep their neighbours, and their new terrains take their LOD's group.
            scene.MovePlayerTo(new Vector3(35, 0, 25));
            AssertNeighbours(scene);
            // With the player in column 4, (3, 2) is two columns away and now far (5), while (3,
            // 5) is adjacent and near (3).
            Assert.Equal(5, ((WorldCellWithTerrain)scene.Cells()[(3, 2)]).Terrain.groupingID);
            Assert.Equal(3, ((WorldCellWithTerrain)scene.Cells()[(3, 5)]).Terrain.groupingID);
            Assert.Empty(EngineHost.LoggedErrors);
        }
    }
}

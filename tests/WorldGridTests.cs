/*
 * Exercises WorldGridBase index arithmetic and the checks built on it. Endless rows and columns
 * fold onto the finite grid by floor modulo, and endless offsets count whole grids and then uneven
 * row lengths. In an endless two-layer world, sub-layer objects are grouped under the base cell
 * they lie in, including on negative indices. A sub layer whose cell size does not divide the base
 * layer's makes the world log one error and stay disabled. The in-bounds checkers accept any index
 * on an endless axis only.
 */
using System.Collections.Generic;
using System.Linq;
using DynamicLoadingKit;
using UnityEngine;
using Xunit;

namespace GridStreaming.Tests
{
    public class WorldGridTests : EngineTest
    {
        [Fact]
        public void EndlessCellsMapOntoTheWorldGridByFloorModulo()
        {
            WorldGridBase grid = TestScene.Grid(4, 3, 10f);

            // Floor modulo over 4 rows: 9 gives 1, -1 gives 3 rather than the -1 that C#'s %
            // operator gives, and -8 gives 0.
            Assert.Equal(1, grid.ConvertEndlessGridRowToWorldGridRow_ZeroBased(9));
            Assert.Equal(3, grid.ConvertEndlessGridRowToWorldGridRow_ZeroBased(-1));
            Assert.Equal(0, grid.ConvertEndlessGridRowToWorldGridRow_ZeroBased(-8));
            // Rows fold modulo 4 (-1 gives 3) and columns modulo 3 (7 gives 1).
            Assert.Equal(new Cell(3, 1, 0), grid.ConvertCellOnEndlessGridToCellOnWorldGrid_ZeroBased(new Cell(-1, 7, 5)));
        }

        [Fact]
        public void EndlessCellOffsetsCountWholeGridsThenUnevenRows()
        {
            WorldGridBase grid = TestScene.Grid(4, 3, 10f);
            // The four rows total 100 units, which is the length of one whole grid along rows.
            TestScene.Set(grid, "rowLengths", new[] { 10f, 20f, 30f, 40f });

            Vector3 offset = grid.GetOffsetOfEndlessGridCell_ZeroBased(new Cell(5, -1));
            // Row 5 is one whole grid (100) plus row 0's length (10), so z is 110. Column -1 is
            // one 10-unit column left of zero, so x is -10.
            Assert.Equal(new Vector3(-10f, 0f, 110f), offset);
            Assert.Equal(new Cell(5, -1), grid.GetEndlessGridCellAtOffset_ZeroBased(offset));
            // Row 5 uses row 1's length of 20 and so spans z 110 up to 130. 129.9 is still in row
            // 5, 130 starts row 6, and x -0.1 falls in column -1 while x 0 falls in column 0.
            Assert.Equal(new Cell(5, -1), grid.GetEndlessGridCellAtOffset_ZeroBased(new Vector3(-0.1f, 0f, 129.9f)));
            Assert.Equal(new Cell(6, 0), grid.GetEndlessGridCellAtOffset_ZeroBased(new Vector3(0f, 0f, 130f)));
        }

        /// <summary>
        /// An endless world of a base layer and a sub layer with the player at the origin: each
        /// loaded sub cell (1-based endless row, column) with the base cell its object is grouped under.
        /// </summary>
        static Dictionary<(int row, int column), string> BaseCellGroupsOfSubCells(WorldGridBase baseGrid, WorldGridBase subGrid, int baseRings, Vector3 playerPosition)
        {
            TestScene.RegisterScenes("Base", baseGrid.Rows, baseGrid.Columns);
            TestScene.RegisterScenes("Sub", subGrid.Rows, subGrid.Columns);
            TestScene scene = TestScene.Build(baseGrid, TestScene.RingPattern(baseRings, 0), playerPosition, s =>
            {
                GridValues<bool> endless = new GridValues<bool>();
                TestScene.Set(endless, "rowValue", true);
                TestScene.Set(endless, "columnValue", true);
                TestScene.Set(s.world, "endlessAxes", endless);
                // With grouping on, each sub object's parent is the object for its base cell, and
                // the helper returns that parent's name.
                TestScene.Set(s.world.HierarchyOrganizer, "groupObjectsFromSameBaseCell", true);
                s.AddGridLayer(subGrid, TestScene.RingPattern(1, 0, 2, "Sub"));
            });
            scene.RunUntilIdle();
            return scene.Cells(1).ToDictionary(c => c.Key, c => c.Value.GetCellObjectBelongingToCell(1).transform.parent.name);
        }

        [Fact]
        public void SubLayerCellsOnNegativeIndicesAreGroupedUnderTheBaseCellTheyLieIn()
        {
            // Two sub cells a base cell: sub column 0 (zero-based -1) lies in base column 0.
            Dictionary<(int row, int column), string> groups = BaseCellGroupsOfSubCells(
                TestScene.Grid(4, 4, 20f, TestScene.LOD("Base")), TestScene.Grid(8, 8, 10f, TestScene.LOD("Sub")), 1, new Vector3(5, 0, 5));
            Assert.Equal("Base_Cell_0_0", groups[(0, 0)]);
            Assert.Equal("Base_Cell_0_1", groups[(1, 0)]);
            // Sub (2,2) is zero-based (1,1), and floor(1 / 2) = 0 is base one-based 1, so the name
            // is Base_Cell_1_1. As these names show, the column comes before the row.
            Assert.Equal("Base_Cell_1_1", groups[(2, 2)]);

            // One base row of four sub rows: sub row -3 (zero-based -4) lies in base row 0, -4 in -1.
            EngineHost.Reset();
            WorldGridBase oneRow = TestScene.Grid(1, 4, 20f, TestScene.LOD("Base"));
            TestScene.Set(oneRow, "rowLengths", new[] { 40f });
            groups = BaseCellGroupsOfSubCells(oneRow, TestScene.Grid(4, 8, 10f, TestScene.LOD("Sub")), 0, new Vector3(5, 0, -35));
            Assert.Equal("Base_Cell_1_0", groups[(-3, 1)]);
            // Sub row -4 is zero-based -5, and floor(-5 / 4) = -2 is one-based -1. Sub column 1 is
            // zero-based 0, which gives base column 1.
            Assert.Equal("Base_Cell_1_-1", groups[(-4, 1)]);
        }

        [Fact]
        public void AWorldWhoseGridLayersDoNotAlignLogsWhyOnceAndTakesNoUsers()
        {
            TestScene.RegisterScenes("Base", 4, 4);
            TestScene.RegisterScenes("Sub", 8, 8);
            TestScene scene = TestScene.Build(TestScene.Grid(4, 4, 20f, TestScene.LOD("Base")), TestScene.RingPattern(1, 0), new Vector3(5, 0, 5),
                s => s.AddGridLayer(TestScene.Grid(8, 8, 12f, TestScene.LOD("Sub")), TestScene.RingPattern(1, 0, 2, "Sub")));
            for (int i = 0; i < 5; i++)
                EngineHost.RunFrame();

            // After five frames the error has been logged exactly once.
            Assert.Equal(new[] { "The World Grid on Layer 2 is not compatible with World Grid on the Base Layer (Layer 1). Their widths are not the same." }, EngineHost.LoggedErrors);
            Assert.False(scene.world.enabled);
            List<GameObject> roots = new List<GameObject>();
            scene.worldObject.scene.GetRootGameObjects(roots);
            // Only the player and world roots exist, so no cell object was loaded.
            Assert.Equal(new[] { "Player", "World" }, roots.Select(r => r.name).OrderBy(n => n));
        }

        [Fact]
        public void InBoundsCheckersAcceptAnyIndexOnAnEndlessAxisOnly()
        {
            // Rows wrap (4, endless) and columns are bounded to 3: any row is accepted, while
            // columns 3 and -1 are rejected.
            InBoundsChecker flat = new TwoDimensionalInBoundsChecker(4, true, 3, false);
            Assert.True(flat.IsCellInBounds(new Cell(-7, 2)));
            Assert.True(flat.IsCellInBounds(new Cell(100, 0)));
            Assert.False(flat.IsCellInBounds(new Cell(0, 3)));
            Assert.False(flat.IsCellInBounds(new Cell(0, -1)));

            // Column -5 is accepted, so that axis is endless. A first index of 4 and a third index
            // of 2 are each rejected as out of range.
            InBoundsChecker deep = new ThreeDimensionalInBoundsChecker(2, false, 4, false, 3, true);
            Assert.True(deep.IsCellInBounds(new Cell(3, -5, 1)));
            Assert.False(deep.IsCellInBounds(new Cell(3, 0, 2)));
            Assert.False(deep.IsCellInBounds(new Cell(4, 0, 0)));
        }
    }
}

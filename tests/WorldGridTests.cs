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

            Assert.Equal(1, grid.ConvertEndlessGridRowToWorldGridRow_ZeroBased(9));
            Assert.Equal(3, grid.ConvertEndlessGridRowToWorldGridRow_ZeroBased(-1));
            Assert.Equal(0, grid.ConvertEndlessGridRowToWorldGridRow_ZeroBased(-8));
            Assert.Equal(new Cell(3, 1, 0), grid.ConvertCellOnEndlessGridToCellOnWorldGrid_ZeroBased(new Cell(-1, 7, 5)));
        }

        [Fact]
        public void EndlessCellOffsetsCountWholeGridsThenUnevenRows()
        {
            WorldGridBase grid = TestScene.Grid(4, 3, 10f);
            TestScene.Set(grid, "rowLengths", new[] { 10f, 20f, 30f, 40f });

            Vector3 offset = grid.GetOffsetOfEndlessGridCell_ZeroBased(new Cell(5, -1));
            Assert.Equal(new Vector3(-10f, 0f, 110f), offset);
            Assert.Equal(new Cell(5, -1), grid.GetEndlessGridCellAtOffset_ZeroBased(offset));
            Assert.Equal(new Cell(5, -1), grid.GetEndlessGridCellAtOffset_ZeroBased(new Vector3(-0.1f, 0f, 129.9f)));
            Assert.Equal(new Cell(6, 0), grid.GetEndlessGridCellAtOffset_ZeroBased(new Vector3(0f, 0f, 130f)));
        }

        [Fact]
        public void InBoundsCheckersAcceptAnyIndexOnAnEndlessAxisOnly()
        {
            InBoundsChecker flat = new TwoDimensionalInBoundsChecker(4, true, 3, false);
            Assert.True(flat.IsCellInBounds(new Cell(-7, 2)));
            Assert.True(flat.IsCellInBounds(new Cell(100, 0)));
            Assert.False(flat.IsCellInBounds(new Cell(0, 3)));
            Assert.False(flat.IsCellInBounds(new Cell(0, -1)));

            InBoundsChecker deep = new ThreeDimensionalInBoundsChecker(2, false, 4, false, 3, true);
            Assert.True(deep.IsCellInBounds(new Cell(3, -5, 1)));
            Assert.False(deep.IsCellInBounds(new Cell(3, 0, 2)));
            Assert.False(deep.IsCellInBounds(new Cell(4, 0, 0)));
        }
    }
}

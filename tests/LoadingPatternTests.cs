/*
 * Checks LoadingPatternRepository lookups and the cells that LoadingPattern.AddCells_ZeroBased
 * produces. Elements turns (row, column, lod) offsets into pattern elements on layer 0. Cells runs
 * a pattern for a key cell and the first cell of the inner area, checks that every result carries
 * the requested grid layer, and returns sorted triples, so the order in which cells are added does
 * not matter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DynamicLoadingKit;
using Xunit;

namespace GridStreaming.Tests
{
    public class LoadingPatternTests : EngineTest
    {
        static List<PatternElement> Elements(params (int row, int column, int lod)[] elements)
        {
            return elements.Select(e => new PatternElement(new CellClass(e.row, e.column, 0), e.lod)).ToList();
        }

        static (int row, int column, int lod)[] Cells(LoadingPattern pattern, Cell keyCell, Cell firstCellInInnerArea, int gridLayer = 0)
        {
            List<DetailedCell> cells = new List<DetailedCell>();
            pattern.AddCells_ZeroBased(keyCell, firstCellInInnerArea, gridLayer, cells);
            Assert.All(cells, c => Assert.Equal(gridLayer, c.gridLayerIndex));
            // Tuples sort by row, then column, then LOD.
            return cells.Select(c => (c.cell.row, c.cell.column, c.lod)).OrderBy(c => c).ToArray();
        }

        [Fact]
        public void TheRepositoryFindsAPatternByOneBasedIndexNameAndIDAndRefusesIndexZeroAndUnknownNames()
        {
            LoadingPatternRepository repository = TestScene.Repository(
                TestScene.RingPattern(1, 0, repositoryID: 7, name: "Small"), TestScene.RingPattern(2, 0, repositoryID: 3, name: "Big"));

            // Indexes are 1-based: 2 gives the second pattern. Lookups by ID 3 and by name must
            // return the same instance, index 0 throws IndexOutOfRangeException, and an unknown
            // name throws InvalidNameException.
            LoadingPattern big = repository.GetLoadingPatternByIndex(2);
            Assert.Equal("Big", big.Name);
            Assert.Same(big, repository.GetLoadingPatternByID(3));
            Assert.Same(big, repository.GetLoadingPatternByName("Big"));
            Assert.Equal("Small", repository.GetLoadingPatternByIndex(1).Name);
            Assert.Throws<IndexOutOfRangeException>(() => repository.GetLoadingPatternByIndex(0));
            Assert.Throws<InvalidNameException>(() => repository.GetLoadingPatternByName("Missing"));
        }

        [Fact]
        public void AUniformRingGivesTheCellsAroundTheInnerAreaWithTheirLODs()
        {
            LoadingPattern ring = TestScene.Repository(TestScene.RingPattern(1, 1)).GetLoadingPatternByIndex(1);

            // RingPattern(1, 1) reaches two cells, so around (5, 5) rows and columns run from 3 to
            // 7. The LOD is 0 within Chebyshev distance 1 and 1 beyond, for example (4, 5) gives 0
            // and (3, 3) gives 1.
            var expected = from row in Enumerable.Range(3, 5) from column in Enumerable.Range(3, 5)
                           select (row, column, Math.Max(Math.Abs(row - 5), Math.Abs(column - 5)) <= 1 ? 0 : 1);
            Assert.Equal(expected, Cells(ring, new Cell(0, 0), new Cell(5, 5), gridLayer: 2));
        }

        [Fact]
        public void ANonUniformPatternPicksTheKeyCellsOwnPatternIgnoringTheLayerAndElseTheDefault()
        {
            var ring = from row in Enumerable.Range(-1, 3) from column in Enumerable.Range(-1, 3) select (row, column, 0);
            // The default is a 3x3 block at LOD 0 with one thickness; cell (2, 3) has its own
            // three-element pattern over two LODs.
            CellPattern byDefault = TestScene.CellPattern(new CellClass(0, 0, 0), Elements(ring.ToArray()), new[] { 1 }, LoadingPatternType.NonUniformRing);
            CellPattern ofCell2_3 = TestScene.CellPattern(new CellClass(2, 3, 0), Elements((0, 0, 0), (0, 1, 1), (1, 0, 1)), new[] { 1, 1 }, LoadingPatternType.NonUniformRing);
            LoadingPattern pattern = TestScene.Repository(
                TestScene.Pattern("Mixed", 5, true, LoadingPatternType.NonUniformRing, byDefault, ofCell2_3)).GetLoadingPatternByName("Mixed");

            // Key cell (2, 3, 7) still matches the pattern made for (2, 3, 0), because the layer
            // is ignored. Its offsets are added to (10, 20), so (0, 1) gives (10, 21).
            Assert.Equal(new[] { (10, 20, 0), (10, 21, 1), (11, 20, 1) }, Cells(pattern, new Cell(2, 3, 7), new Cell(10, 20)));
            // Key cell (3, 2) has no pattern of its own, so the default 3x3 block around (10, 20)
            // is used: rows 9 to 11, columns 19 to 21.
            Assert.Equal(ring.Select(c => (c.row + 10, c.column + 20, 0)), Cells(pattern, new Cell(3, 2), new Cell(10, 20)));
            // 2 matches the cell pattern with two LOD thicknesses, not the default's one.
            Assert.Equal(2, pattern.MaxLevelsOfDetail);

            // Here the default pattern is null, and a key cell with its own pattern is still
            // served.
            LoadingPattern withoutDefault = TestScene.Repository(
                TestScene.Pattern("Sparse", 6, true, LoadingPatternType.NonUniformRing, null, ofCell2_3)).GetLoadingPatternByIndex(1);
            Assert.Equal(new[] { (10, 20, 0), (10, 21, 1), (11, 20, 1) }, Cells(withoutDefault, new Cell(2, 3), new Cell(10, 20)));
        }
    }
}

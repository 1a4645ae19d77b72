/*
 * Builds scene names through CellString the same way the loader does, for LODs with and without a
 * custom NamingConvention. LOD attaches a convention only when a format is given, and always sets
 * chunking. Name initializes the LOD on the grid before matching the string to a cell and chunk.
 * The refusal test shows that Initialize is where a format that does not fit the grid is rejected.
 */
using DynamicLoadingKit;
using UnityEngine;
using Xunit;

namespace GridStreaming.Tests
{
    /// <summary>Scene names as the loader builds them: the LOD picks its convention, a CellString names 1-based cells.</summary>
    public class NamingConventionTests : EngineTest
    {
        static WorldGridBase Flat() { return TestScene.Grid(6, 6, 10f); }

        /// <summary>
        /// A 3D copy of the flat grid: three layers, each 10 units tall.
        /// </summary>
        static WorldGridBase Grid3D()
        {
            WorldGridBase grid = Flat();
            TestScene.Set(grid, "worldType", WorldType.Three_Dimensional);
            TestScene.Set(grid, "layers", 3);
            TestScene.Set(grid, "layerHeights", new[] { 10f, 10f, 10f });
            return grid;
        }

        static GridLODDetails LOD(string group, string format = null, bool startsAt0 = false, bool chunked = false)
        {
            GridLODDetails lod = TestScene.LOD(group);
            if (format != null)
            {
                NamingConvention convention = new NamingConvention();
                TestScene.Set(convention, "format", format);
                TestScene.Set(convention, "numberingStartsAt0", startsAt0);
                TestScene.Set(lod, "namingConvention", convention);
            }
            TestScene.Set(lod, "utilizeCellChunking", chunked);
            return lod;
        }

        static string Name(WorldGridBase grid, GridLODDetails lod, Cell cell, int chunk)
        {
            lod.Initialize(grid, 1);
            CellString name = new CellString(lod.GroupName, lod.NamingConvention, grid.IsWorldGrid3D, lod.UtilizesCellChunking);
            name.MatchStringToCell(cell, chunk);
            return name.String;
        }

        [Fact]
        public void WithoutAConventionCellsAreNamedByTheDefaultsFromOne()
        {
            // The default name is the group, then the Cell's second number, then its first. A 3D
            // grid with chunking adds the layer (2) and the chunk (4).
            Assert.Equal("Near_3_5", Name(Flat(), LOD("Near"), new Cell(5, 3), 1));
            Assert.Equal("Caves_3_5_2_4", Name(Grid3D(), LOD("Caves", chunked: true), new Cell(5, 3, 2), 4));
        }

        [Fact]
        public void ACustomConventionNumbersFromZeroAndKeepsItsOtherTextAsItIs()
        {
            GridLODDetails lod = LOD("Tile", "%g-%y.%x#%c", startsAt0: true, chunked: true);
            // %y takes the Cell's first number and %x its second, each lowered by one because
            // numbering starts at 0. Chunk 1 becomes 0, and the '-', '.' and '#' between them are
            // kept.
            Assert.Equal("Tile-0.1#0", Name(Flat(), lod, new Cell(1, 2), 1));
        }

        [Fact]
        public void AConventionThatDoesNotFitTheCellsIsRefused()
        {
            // The three formats lack a %y, use %c on an LOD without chunking, and have no layer
            // part on a 3D grid.
            Assert.Throws<InvalidNameException>(() => LOD("NoRow", "%g_%x").Initialize(Flat(), 1));
            Assert.Throws<InvalidNameException>(() => LOD("Chunk", "%g_%x_%y_%c").Initialize(Flat(), 1));
            Assert.Throws<InvalidNameException>(() => LOD("Flat", "%g_%x_%y").Initialize(Grid3D(), 1));
        }
    }
}

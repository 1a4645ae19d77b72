using System;
using UnityEngine;

namespace DynamicLoadingKit
{
    /// <summary>
    /// The data of one World Grid: how many rows, columns and layers it has, how long, wide and
    /// high each of them is, which cells are empty and the levels of detail its cells use. Rows
    /// run along z (along y on a 2D XY grid), columns along x and layers along y.
    /// </summary>
    public class WorldGridBase : ScriptableObject
    {
        #region Fields
        [SerializeField]
        internal int rows = 1;
        [SerializeField]
        internal int columns = 1;
        [SerializeField]
        internal int layers = 1;
        [SerializeField]
        internal WorldType worldType = WorldType.Two_Dimensional_On_XZ_Axes;

        /// <summary>
        /// One entry a row, column or layer. Layer heights are only read on 3D grids.
        /// </summary>
        [SerializeField]
        internal float[] rowLengths;
        [SerializeField]
        internal float[] columnWidths;
        [SerializeField]
        internal float[] layerHeights;

        /// <summary>
        /// Flattened as row * columns + column + rows * columns * layer (zero-based). Null or
        /// empty means no cell is empty.
        /// </summary>
        [SerializeField]
        internal bool[] emptyCells;

        [SerializeField]
        internal GridLODDetails[] gridLODDetails;

        // Start of each row, column and layer measured from the start of the grid, with the grid's
        // full size as the last entry. Built on first use.
        [NonSerialized]
        private float[] rowStarts, columnStarts, layerStarts;
        #endregion

        #region Properties
        public int Rows { get { return rows; } }
        public int Columns { get { return columns; } }
        public int Layers { get { return IsWorldGrid3D ? layers : 1; } }
        public WorldType WorldType { get { return worldType; } }
        public bool IsWorldGrid3D { get { return worldType == WorldType.Three_Dimensional; } }

        /// <summary>The width of the whole grid (all columns).</summary>
        public float Width { get { return Starts(ref columnStarts, columnWidths, columns)[columns]; } }
        /// <summary>The length of the whole grid (all rows).</summary>
        public float Length { get { return Starts(ref rowStarts, rowLengths, rows)[rows]; } }
        /// <summary>The height of the whole grid (all layers); 0 on a 2D grid.</summary>
        public float Height { get { return IsWorldGrid3D ? Starts(ref layerStarts, layerHeights, layers)[layers] : 0f; } }
        #endregion

        #region Sizes
        internal float GetLengthOfWorldGridRow_ZeroBased(int row) { return rowLengths[row]; }
        internal float GetWidthOfWorldGridColumn_ZeroBased(int column) { return columnWidths[column]; }
        internal float GetHeightOfWorldGridLayer_ZeroBased(int layer) { return layerHeights[layer]; }

        internal CellDimensions GetDimensionsOfWorldGridCell_ZeroBased(Cell cellOnWorldGrid)
        {
            return new CellDimensions
            {
                width = columnWidths[cellOnWorldGrid.column],
                length = rowLengths[cellOnWorldGrid.row],
                height = IsWorldGrid3D ? layerHeights[cellOnWorldGrid.layer] : 0f
            };
        }

        /// <summary>
        /// The distance from the start of endless row, column or layer 0 to the start of the given
        /// one: whole grids first, then the indexes inside the grid.
        /// </summary>
        internal Vector3 GetOffsetOfEndlessGridCell_ZeroBased(Cell cellOnEndlessGrid)
        {
            float x = OffsetOf(cellOnEndlessGrid.column, Starts(ref columnStarts, columnWidths, columns));
            float rowOffset = OffsetOf(cellOnEndlessGrid.row, Starts(ref rowStarts, rowLengths, rows));

            switch (worldType)
            {
                case WorldType.Two_Dimensional_On_XY_Axes:
                    return new Vector3(x, rowOffset, 0f);
                case WorldType.Three_Dimensional:
                    return new Vector3(x, OffsetOf(cellOnEndlessGrid.layer, Starts(ref layerStarts, layerHeights, layers)), rowOffset);
                default:
                    return new Vector3(x, 0f, rowOffset);
            }
        }

        /// <summary>
        /// The endless cell whose area holds the given offset from the start of endless cell 0 (the
        /// reverse of GetOffsetOfEndlessGridCell_ZeroBased).
        /// </summary>
        internal Cell GetEndlessGridCellAtOffset_ZeroBased(Vector3 offset)
        {
            int column = IndexAt(offset.x, Starts(ref columnStarts, columnWidths, columns));

            switch (worldType)
            {
                case WorldType.Two_Dimensional_On_XY_Axes:
                    return new Cell(IndexAt(offset.y, Starts(ref rowStarts, rowLengths, rows)), column, 0);
                case WorldType.Three_Dimensional:
                    return new Cell(IndexAt(offset.z, Starts(ref rowStarts, rowLengths, rows)), column, IndexAt(offset.y, Starts(ref layerStarts, layerHeights, layers)));
                default:
                    return new Cell(IndexAt(offset.z, Starts(ref rowStarts, rowLengths, rows)), column, 0);
            }
        }

        private static float[] Starts(ref float[] starts, float[] sizes, int count)
        {
            if (starts == null)
            {
                starts = new float[count + 1];
                for (int i = 0; i < count; i++)
                    starts[i + 1] = starts[i] + sizes[i];
            }
            return starts;
        }

        private static float OffsetOf(int endlessIndex, float[] starts)
        {
            int count = starts.Length - 1;
            int index = FloorModulo(endlessIndex, count);
            return ((endlessIndex - index) / count) * starts[count] + starts[index];
        }

        private static int IndexAt(float offset, float[] starts)
        {
            int count = starts.Length - 1;
            float total = starts[count];
            int wholeGrids = (int)Math.Floor(offset / total);
            float intoGrid = offset - wholeGrids * total;

            int index = 0;
            while (index < count - 1 && intoGrid >= starts[index + 1])
                index++;

            return wholeGrids * count + index;
        }
        #endregion

        #region Cells
        internal bool IsCellEmpty(int flattenedCellIndex)
        {
            return emptyCells != null && emptyCells.Length > 0 && emptyCells[flattenedCellIndex];
        }

        /// <summary>
        /// The group name of the 1-based level of detail.
        /// </summary>
        public string GetLODGroupName(int levelOfDetail)
        {
            return gridLODDetails[levelOfDetail - 1].GroupName;
        }

        /// <summary>
        /// Whether the 1-based level of detail splits its cells into chunks.
        /// </summary>
        public bool DoesLODUtilizeChunking(int levelOfDetail)
        {
            return gridLODDetails[levelOfDetail - 1].UtilizesCellChunking;
        }

        public Cell ToOneBasedCell(Cell zeroBasedCell)
        {
            return zeroBasedCell + new Cell(1, 1, 1);
        }

        public Cell ToZeroBasedCell(Cell oneBasedCell)
        {
            return oneBasedCell - new Cell(1, 1, 1);
        }
        #endregion

        #region Endless Grid To World Grid
        // An endless grid repeats the world grid forever on every axis, so an endless index maps to
        // the world index by a floor modulo: with 4 rows, endless row 9 is row 1 and row -1 is row 3.
        internal int ConvertEndlessGridRowToWorldGridRow_ZeroBased(int endlessGridRow)
        {
            return FloorModulo(endlessGridRow, rows);
        }

        internal int ConvertEndlessGridColumnToWorldGridColumn_ZeroBased(int endlessGridColumn)
        {
            return FloorModulo(endlessGridColumn, columns);
        }

        internal int ConvertEndlessGridLayerToWorldGridLayer_ZeroBased(int endlessGridLayer)
        {
            return IsWorldGrid3D ? FloorModulo(endlessGridLayer, layers) : 0;
        }

        internal Cell ConvertCellOnEndlessGridToCellOnWorldGrid_ZeroBased(Cell cellOnEndlessGrid)
        {
            return new Cell(ConvertEndlessGridRowToWorldGridRow_ZeroBased(cellOnEndlessGrid.row), ConvertEndlessGridColumnToWorldGridColumn_ZeroBased(cellOnEndlessGrid.column), ConvertEndlessGridLayerToWorldGridLayer_ZeroBased(cellOnEndlessGrid.layer));
        }

        private static int FloorModulo(int value, int count)
        {
            int remainder = value % count;
            return remainder < 0 ? remainder + count : remainder;
        }
        #endregion
    }
}

/*
 * Looks up per-cell values stored row by row in one flat array for a rows × columns grid.
 * World-grid cells map straight to an index, endless-grid cells first have row and column wrapped
 * into range, and the cell's layer is not read.
 */
using System;

namespace DynamicLoadingKit
{
    internal class FullArrayIndexer2D<T> : CellBasedIndexer<T>
    {
        private T[] fullArray;
        private int rows;
        private int columns;

        public FullArrayIndexer2D(T[] arr, int rows, int columns)
        {
            this.fullArray = arr;
            this.rows = rows;
            this.columns = columns;
        }

        public sealed override T GetValueByCellOnEndlessGrid(Cell cellOnEndlessGrid)
        {
            return fullArray[Get1DArrayIndex(EndlessToWorldIndex(cellOnEndlessGrid.row, rows), EndlessToWorldIndex(cellOnEndlessGrid.column, columns))];
        }

        public sealed override T GetValueByCellOnWorldGrid(Cell cellOnWorldGrid)
        {
            return fullArray[Get1DArrayIndex(cellOnWorldGrid.row, cellOnWorldGrid.column)];
        }

        public sealed override T GetValueByArrayIndex(int arrayIndex)
        {
            return fullArray[arrayIndex];
        }

        /// <summary>
        /// Row-major flattening: with 3 columns, row 2, column 1 becomes index 7. The rows field is
        /// used only for wrapping.
        /// </summary>
        private int Get1DArrayIndex(int row, int column)
        {
            return row * columns + column;
        }

        /// <summary>
        /// Same wrap as the axis indexer: with rows = 2, row -1 becomes (2 - 1) % 2 = 1 and row 3
        /// becomes 9 % 2 = 1.
        /// </summary>
        private int EndlessToWorldIndex(int endlessIndex, int cellsOnAxis)
        {
            return (Math.Abs(endlessIndex * cellsOnAxis) + endlessIndex) % cellsOnAxis;
        }
    }
}

/*
 * Looks up per-cell values for a rows × columns × layers grid stored in one flat array, each layer
 * being a row-major block of rows * columns entries. Endless-grid cells have all three coordinates
 * wrapped into range before flattening. World-grid cells are used as given, and array indices read
 * the array directly.
 */
using System;

namespace DynamicLoadingKit
{
    internal class FullArrayIndexer3D<T> : CellBasedIndexer<T>
    {
        
        private T[] fullArray;
        private int rows;
        private int columns;
        private int layers;
        private int cellsOnEachLayer;

        public FullArrayIndexer3D(T[] arr, int rows, int columns, int layers)
        {
            this.fullArray = arr;
            this.rows = rows;
            this.columns = columns;
            this.layers = layers;
            // Size of one layer block, used as the layer stride in Get1DArrayIndex.
            this.cellsOnEachLayer = rows * columns;
        }

        public sealed override T GetValueByCellOnEndlessGrid(Cell cellOnEndlessGrid)
        {
            return fullArray[Get1DArrayIndex(EndlessToWorldIndex(cellOnEndlessGrid.row, rows), EndlessToWorldIndex(cellOnEndlessGrid.column, columns), EndlessToWorldIndex(cellOnEndlessGrid.layer, layers))];
        }

        public sealed override T GetValueByCellOnWorldGrid(Cell cellOnWorldGrid)
        {
            return fullArray[Get1DArrayIndex(cellOnWorldGrid.row, cellOnWorldGrid.column, cellOnWorldGrid.layer)];
        }

        public sealed override T GetValueByArrayIndex(int arrayIndex)
        {
            return fullArray[arrayIndex];
        }

        private int Get1DArrayIndex(int row, int column, int layer)
        {
            // With rows 2 and columns 3, cell (row 1, column 2, layer 1) becomes 3 + 2 + 6 = 11,
            // the last of the 12 entries when there are 2 layers.
            return row * columns + column + layer * cellsOnEachLayer;
        }

        /// <summary>
        /// Wraps each axis with its own count: with layers = 2, layer -3 becomes (6 - 3) % 2 = 1.
        /// </summary>
        private int EndlessToWorldIndex(int endlessIndex, int cellsOnAxis)
        {
            return (Math.Abs(endlessIndex * cellsOnAxis) + endlessIndex) % cellsOnAxis;
        }
    }
}

/*
 * Decides whether a cell lies inside a three-dimensional grid by passing its layer, row and
 * column, each with that axis's stored count and endless flag, to the inherited IsIndexInBounds;
 * the cell counts as in bounds only when all three axes pass.
 */
namespace DynamicLoadingKit
{
    /// <summary>
    /// Checks layers, rows and columns of a cell on a three-dimensional grid.
    /// </summary>
    internal sealed class ThreeDimensionalInBoundsChecker : InBoundsChecker
    {
        #region Fields
        /// <summary>
        /// The constructor stores each axis's count and endless flag once, and they stay fixed for
        /// the life of the checker.
        /// </summary>
        private readonly int layers;
        private readonly bool layersEndless;
        private readonly int rows;
        private readonly bool rowsEndless;
        private readonly int columns;
        private readonly bool columnsEndless;
        #endregion

        #region Constructors
        internal ThreeDimensionalInBoundsChecker(int layers, bool layersEndless, int rows, bool rowsEndless, int columns, bool columnsEndless)
        {
            this.layers = layers;
            this.layersEndless = layersEndless;
            this.rows = rows;
            this.rowsEndless = rowsEndless;
            this.columns = columns;
            this.columnsEndless = columnsEndless;
        }
        #endregion

        #region Methods
        internal override bool IsCellInBounds(Cell cell)
        {
            // The && chain short-circuits, so when the layer fails, the row and column are not
            // checked.
            return IsIndexInBounds(cell.layer, layers, layersEndless) &&
                   IsIndexInBounds(cell.row, rows, rowsEndless) &&
                   IsIndexInBounds(cell.column, columns, columnsEndless);
        }
        #endregion
    }
}

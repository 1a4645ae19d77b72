/*
 * Decides whether a cell lies inside a two-dimensional grid by passing its row and column, each
 * with that axis's count and endless flag, to the inherited IsIndexInBounds; the cell counts as in
 * bounds only when both pass.
 */
namespace DynamicLoadingKit
{
    /// <summary>
    /// Checks rows and columns; the layer of a cell on a two-dimensional grid is ignored.
    /// </summary>
    internal sealed class TwoDimensionalInBoundsChecker : InBoundsChecker
    {
        #region Fields
        private readonly int rows;
        private readonly bool rowsEndless;
        private readonly int columns;
        private readonly bool columnsEndless;
        #endregion

        #region Constructors
        internal TwoDimensionalInBoundsChecker(int rows, bool rowsEndless, int columns, bool columnsEndless)
        {
            this.rows = rows;
            this.rowsEndless = rowsEndless;
            this.columns = columns;
            this.columnsEndless = columnsEndless;
        }
        #endregion

        #region Methods
        internal override bool IsCellInBounds(Cell cell)
        {
            // The cell's layer is never read, so cells that differ only in layer always get the
            // same answer.
            return IsIndexInBounds(cell.row, rows, rowsEndless) && IsIndexInBounds(cell.column, columns, columnsEndless);
        }
        #endregion
    }
}

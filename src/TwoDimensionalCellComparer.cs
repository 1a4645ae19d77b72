using System.Collections.Generic;

namespace DynamicLoadingKit
{
    /// <summary>
    /// Treats two cells as equal when row and column match, whatever their layers. Used for cells
    /// on two-dimensional grids, where the layer carries no meaning.
    /// </summary>
    internal sealed class TwoDimensionalCellComparer : EqualityComparer<Cell>
    {
        #region Methods
        public override bool Equals(Cell x, Cell y)
        {
            return x.row == y.row && x.column == y.column;
        }

        /// <summary>
        /// Leaves the layer out, so cells that Equals calls equal always share a hash code.
        /// </summary>
        public override int GetHashCode(Cell obj)
        {
            unchecked
            {
                return obj.row * 397 ^ obj.column;
            }
        }
        #endregion
    }
}

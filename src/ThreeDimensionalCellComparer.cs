using System.Collections.Generic;

namespace DynamicLoadingKit
{
    /// <summary>
    /// Treats two cells as equal when row, column and layer all match. Used for cells on
    /// three-dimensional grids.
    /// </summary>
    internal sealed class ThreeDimensionalCellComparer : EqualityComparer<Cell>
    {
        #region Methods
        public override bool Equals(Cell x, Cell y)
        {
            return x == y;
        }

        public override int GetHashCode(Cell obj)
        {
            return obj.GetHashCode();
        }
        #endregion
    }
}

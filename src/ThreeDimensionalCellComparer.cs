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
            return x.row == y.row && x.column == y.column && x.layer == y.layer;
        }

        public override int GetHashCode(Cell obj)
        {
            return HashOf(obj.row, obj.column, obj.layer);
        }

        /// <summary>
        /// Mixes the indices with a prime multiplier so that neighbouring cells, which differ by
        /// one in a single index, land in different buckets.
        /// </summary>
        internal static int HashOf(int row, int column, int layer)
        {
            unchecked
            {
                int hash = row;
                hash = hash * 397 ^ column;
                hash = hash * 397 ^ layer;
                return hash;
            }
        }
        #endregion
    }
}

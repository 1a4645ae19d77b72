namespace DynamicLoadingKit
{
    /// <summary>
    /// A row, column and layer position on a grid. Whether the indices are zero or one based
    /// depends on where the cell comes from (members ending in _ZeroBased use zero-based cells,
    /// public members one-based ones). Two-dimensional grids leave the layer at 0.
    /// <para>This is a mutable value type: a copy can be changed field by field (as the terrain
    /// neighbour search does) without touching the cell it was copied from.</para>
    /// </summary>
    public struct Cell
    {
        #region Fields
        public int row;
        public int column;
        public int layer;
        #endregion

        #region Constructors
        public Cell(int row, int column, int layer)
        {
            this.row = row;
            this.column = column;
            this.layer = layer;
        }

        /// <summary>
        /// A cell on a two-dimensional grid; its layer is 0.
        /// </summary>
        public Cell(int row, int column)
        {
            this.row = row;
            this.column = column;
            layer = 0;
        }
        #endregion

        #region Properties
        public int Row { get { return row; } }
        public int Column { get { return column; } }
        public int Layer { get { return layer; } }
        #endregion

        #region Operators
        /// <summary>
        /// Adds component by component, so (2, 3, 0) + (1, 1, 1) is (3, 4, 1).
        /// </summary>
        public static Cell operator +(Cell a, Cell b)
        {
            return new Cell(a.row + b.row, a.column + b.column, a.layer + b.layer);
        }

        /// <summary>
        /// Subtracts component by component, so (3, 4, 1) - (1, 1, 1) is (2, 3, 0).
        /// </summary>
        public static Cell operator -(Cell a, Cell b)
        {
            return new Cell(a.row - b.row, a.column - b.column, a.layer - b.layer);
        }

        public static bool operator ==(Cell a, Cell b)
        {
            return a.row == b.row && a.column == b.column && a.layer == b.layer;
        }

        public static bool operator !=(Cell a, Cell b)
        {
            return !(a == b);
        }
        #endregion

        #region Equality
        /// <summary>
        /// Compares all three indices, so on its own a cell is a three-dimensional dictionary key.
        /// Use <see cref="TwoDimensionalCellComparer"/> to ignore the layer.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Cell && this == (Cell)obj;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (row * 397 ^ column) * 397 ^ layer;
            }
        }
        #endregion
    }
}

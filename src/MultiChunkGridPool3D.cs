namespace DynamicLoadingKit
{
    /// <summary>
    /// These are N pools (1 per cell).
    /// Each pool will have multiple fixed-size-chunks.
    /// This means that each of these chunks will preallocate X objects of the provided types. 
    /// </summary>
    /// <typeparam name="T"> The type of the objects to pool. </typeparam>
    internal class MultiChunkGridPool3D<T> : IGridPool<T>
        where T : class
    {
        private FixedSizeMultiChunkPool<T>[] pools;

        private int rows;
        private int columns;

        /// <summary>
        /// It creates a pool for each cell.
        /// </summary>
        /// <param name="layers"> The amount of layers of the grid. </param>
        /// <param name="rows"> The amount of rows of the grid. </param>
        /// <param name="columns"> The amount of columns of the grid. </param>
        /// <param name="poolSize"> The amount of objects to prefill for each pool. </param>
        internal MultiChunkGridPool3D(int layers, int rows, int columns, int poolSize)
        {
            this.columns = columns;
            this.rows = rows;
            // One pool per cell across all layers, built eagerly; 2 layers of 3 by 4 makes 24
            // pools.
            pools = new FixedSizeMultiChunkPool<T>[rows * columns * layers];

            for (int i = 0; i < pools.Length; ++i) pools[i] = new FixedSizeMultiChunkPool<T>(poolSize);
        }//MultiChunkGridPool3D


        /// <summary>
        /// Cells are 1-based; each layer is a block of rows*columns stored row by row. With 3 rows
        /// and 4 columns, layer 2 row 2 column 3 maps to 4+2+12 = 18.
        /// </summary>
        public FixedSizeMultiChunkPool<T> this[Cell cell] => pools[(cell.row - 1) * columns + (cell.column - 1) + (columns * rows * (cell.layer - 1))];

    }//MultiChunkGridPool3D
}//DynamicLoadingKit

namespace DynamicLoadingKit
{
    /// <summary>
    /// These are N pools (1 per cell).
    /// Each pool will have multiple fixed-size-chunks.
    /// This means that each of these chunks will preallocate X objects of the provided types.
    /// </summary>
    /// <typeparam name="T"> The type of the objects to pool. </typeparam>
    internal class MultiChunkGridPool2D<T> : IGridPool<T>
        where T : class
    {
        private FixedSizeMultiChunkPool<T>[] pools;

        private int columns;

        /// <summary>
        /// It creates a pool for each cell.
        /// </summary>
        /// <param name="rows"> The amount of rows of the grid. </param>
        /// <param name="columns"> The amount of columns of the grid. </param>
        /// <param name="poolSize"> The amount of objects to prefill for each pool. </param>
        internal MultiChunkGridPool2D(int rows, int columns, int poolSize)
        {
            this.columns = columns;
            // One pool per cell, all built eagerly with poolSize each; 10 rows by 10 columns makes
            // 100 pools.
            pools = new FixedSizeMultiChunkPool<T>[rows * columns];

            for (int i = 0; i < pools.Length; ++i) pools[i] = new FixedSizeMultiChunkPool<T>(poolSize);
        }//MultiChunkGridPool2D


        /// <summary>
        /// Cells are 1-based and stored row by row. With 4 columns, row 2 column 3 maps to 1*4+2 =
        /// 6.
        /// </summary>
        public FixedSizeMultiChunkPool<T> this[Cell cell] => pools[(cell.row - 1) * columns + (cell.column - 1)];

    }//MultiChunkGridPool2D
}//DynamicLoadingKit

using System;
using System.Collections.Generic;

namespace DynamicLoadingKit
{
    /// <summary>
    /// A pool whose storage is made of chunks of a fixed size. The first chunk is allocated up
    /// front; when every slot is taken, another chunk of the same size is added, so the pool
    /// grows without ever copying the objects it already holds. Objects are handed out last in,
    /// first out.
    /// </summary>
    /// <typeparam name="T"> The type of the objects in the pool. </typeparam>
    internal class FixedSizeMultiChunkPool<T> : INewObjectHandler<T>
        where T : class
    {
        #region Fields
        private readonly List<T[]> chunks = new List<T[]>();
        private readonly int chunkSize;
        private int count;
        #endregion

        #region Constructors
        /// <param name="poolSize"> The number of objects each chunk of the pool has room for. </param>
        internal FixedSizeMultiChunkPool(int poolSize)
        {
            if (poolSize <= 0)
                throw new ArgumentOutOfRangeException("poolSize", poolSize, "The pool size must be at least 1.");

            chunkSize = poolSize;
            chunks.Add(new T[chunkSize]);
        }
        #endregion

        #region Methods
        public bool HasObject => count > 0;

        /// <summary>
        /// Takes the object added last. Check HasObject first; an empty pool throws.
        /// </summary>
        public T GetObject()
        {
            if (count == 0)
                throw new InvalidOperationException("The pool is empty.");

            --count;
            T[] chunk = chunks[count / chunkSize];
            int slot = count % chunkSize;
            T obj = chunk[slot];
            // Releases the reference, so the pool does not keep handed-out objects alive.
            chunk[slot] = null;
            return obj;
        }

        /// <summary>
        /// Adds a chunk when the existing ones are full. Chunks are kept once allocated, so
        /// refilling the pool later does not allocate again.
        /// </summary>
        public void AddObject(T obj)
        {
            int chunkIndex = count / chunkSize;
            if (chunkIndex == chunks.Count)
                chunks.Add(new T[chunkSize]);

            chunks[chunkIndex][count % chunkSize] = obj;
            ++count;
        }
        #endregion
    }
}

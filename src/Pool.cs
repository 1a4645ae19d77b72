using System.Collections.Generic;

namespace DynamicLoadingKit
{
    /// <summary>
    /// It creates pools inside the provided lists.
    /// </summary>
    /// <typeparam name="T"> The type of the objects in the pool. </typeparam>
    internal class Pool<T> : INewObjectHandler<T>
        where T : class
    {
        private Queue<T> pool;

        internal Pool()
        {
            pool = new Queue<T>();
        }

        /// <param name="capacity"> The initial capacity of the pool. </param>
        internal Pool(int capacity)
        {
            pool = new Queue<T>(capacity);
        }

        public bool HasObject => pool.Count > 0;

        /// <summary>
        /// Dequeue throws InvalidOperationException on an empty queue, so callers check HasObject
        /// first.
        /// </summary>
        public T GetObject() => pool.Dequeue();

        /// <summary>
        /// No size cap; an object added twice is handed out twice.
        /// </summary>
        public void AddObject(T obj) => pool.Enqueue(obj);
    }
}

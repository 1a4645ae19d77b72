using System;
using System.Collections.Generic;
using UnityEngine;

namespace DynamicLoadingKit
{
    /// <summary>
    /// As <see cref="Pool{T}"/> but the objects are created inside when there is no object they list.
    /// </summary>
    /// <typeparam name="T"> The type of the objects in the pool. </typeparam>
    public class SelfCreatingPool<T> : ISelfCreatingNewObjectHandler<T>
        where T : class
    {
        private Queue<T> pool;

        private Func<T> CreateNewObject;

        /// <param name="CreateNewObjectFunction"> The function used for creating the new object when the pool is empty. </param>
        public SelfCreatingPool(Func<T> CreateNewObjectFunction)
        {
            pool = new Queue<T>();
            CreateNewObject = CreateNewObjectFunction;
        }
        /// <summary>
        /// It returns an object from the pool. Never returns null.
        /// </summary>
        /// <returns> The object. </returns>
        public T GetObject()
        {
            // An empty pool falls back to the factory, so "never null" holds only while the
            // factory never returns null.
            if (pool.Count > 0) return pool.Dequeue();
            else return CreateNewObject.Invoke();
        }//GetObject

        /// <summary>
        /// No cap: the queue keeps every object returned to it.
        /// </summary>
        public void AddObject(T obj) => pool.Enqueue(obj);
    }
}

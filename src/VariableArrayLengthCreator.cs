/*
 * Hands out arrays of T by requested length and takes them back for reuse. The constructor picks
 * both delegates once: with pooling, each length gets its own Pool queue, created on the first get
 * or add for that length; without pooling, each request allocates a new array. Callers use only
 * the two public delegates.
 */
using System;
using System.Collections.Generic;

namespace DynamicLoadingKit
{
    /// <summary>
    /// As <see cref="FixedArrayLengthCreator{T}"/> but with arrays of different size.
    /// </summary>
    /// <typeparam name="T"> The type of the objects inside the array. </typeparam>
    internal class VariableArrayLengthCreator<T>
    {
        /// <summary>
        /// Stays null when pooling is off; only the pooling methods read it.
        /// </summary>
        private Dictionary<int, Pool<T[]>> pools;

        public Func<int, T[]> GetObjectWithArrayLength;

        public Action<T[]> AddObject;

        internal VariableArrayLengthCreator(bool usePooling)
        {
            if (usePooling)
            {
                pools = new Dictionary<int, Pool<T[]>>();

                GetObjectWithArrayLength = TryGetObjectWithArrayLengthFromPool;
                AddObject = AddObjectToPool;
            }
            else
            {
                GetObjectWithArrayLength = (int arrayLength) => new T[arrayLength];
                AddObject = (T[] obj) => obj = null;

            }//if !usePooling
        }//VariableArrayLengthCreator

        private T[] TryGetObjectWithArrayLengthFromPool(int arrayLength)
        {
            Pool<T[]> aPool;

            if (!pools.TryGetValue(arrayLength, out aPool))
            {
                aPool = new Pool<T[]>();
                pools.Add(arrayLength, aPool);
            }

            // A reused array keeps the element values it had when returned.
            return aPool.HasObject ? aPool.GetObject() : new T[arrayLength];

        }//TryGetObjectWithArrayLengthFromPool

        private void AddObjectToPool(T[] obj)
        {
            // The pool is picked by the array's own length, so a returned length-8 array serves
            // only a later request for length 8.
            int arrayLength = obj.Length;

            Pool<T[]> aPool;
            if (!pools.TryGetValue(arrayLength, out aPool))
            {
                aPool = new Pool<T[]>();
                pools.Add(arrayLength, aPool);
            }
            aPool.AddObject(obj);

        }//AddObjectToPool

    }//VariableArrayLengthCreator

}//DynamicLoadingKit

using System;

namespace DynamicLoadingKit
{
    /// <summary>
    ///It encapsulates the object creation and group the object types that can be stored in the created pool.
    ///  It is used inside other clases that need a pool.
    /// </summary>
    /// <typeparam name="T"> The type of the objects inside the array. </typeparam>
    internal class FixedArrayLengthCreator<T>
    {
        private Pool<T[]> internalPool;

        private int arrayLength;

        public Func<T[]> GetObject;

        public Action<T[]> AddObject;

        /// <param name="arrayLength"> The length of the arrays inside the pool. </param>
        /// <param name="usePooling"> If the pool will be used. </param>
        /// <param name="preFillPool"> The amount of array of the arrayLength created initially in the pool. </param>
        internal FixedArrayLengthCreator(int arrayLength, bool usePooling, int preFillPool = 0)
        {
            this.arrayLength = arrayLength;

            if (usePooling)
            {
                internalPool = new Pool<T[]>();

                // A preFillPool of zero or less leaves the pool empty.
                if (preFillPool > 0)
                {
                    for (int i = 0; i < preFillPool; ++i) AddObjectToPool(new T[arrayLength]);
                }//if preFill

                // Delegates are bound once here, so pooling cannot be switched on or off later.
                GetObject = TryGetObjectFromPool;
                AddObject = AddObjectToPool;

            }//if usePooling.
            else
            {
                GetObject = () => new T[arrayLength];//lambda
                // Only reassigns its own parameter, so it has no effect; the array is left to the
                // garbage collector.
                AddObject = (T[] obj) => obj = null; //lambda

            }//else usePooling
        }//FixedArrayLengthCreator

        private T[] TryGetObjectFromPool()
        {
            if (internalPool.HasObject) return internalPool.GetObject();
            else return new T[arrayLength];
        }//TryGetObjectFromPool

        /// <summary>
        /// Callers must return only arrays of arrayLength, since the length is not checked; arrays
        /// are not cleared, so reused ones keep old elements.
        /// </summary>
        private void AddObjectToPool(T[] obj) => internalPool.AddObject(obj);
    }
}

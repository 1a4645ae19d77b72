using System;

namespace DynamicLoadingKit
{
    /// <summary>
    /// It will always create a new object.
    /// </summary>
    /// <typeparam name="T"> The type of the object. </typeparam>
    internal class SelfCreatingNonPool<T> : ISelfCreatingNewObjectHandler<T>
        where T : class
    {
        private Func<T> CreateNewObject;

        /// <summary>
        /// Every GetObject runs the factory and AddObject drops its argument, so nothing is kept
        /// between calls.
        /// </summary>
        internal SelfCreatingNonPool(Func<T> CreateNewObjectFunction)
        {
            CreateNewObject = CreateNewObjectFunction;
        }

        /// <summary>
        /// It returns a new object. Never returns null.
        /// </summary>
        /// <returns> The object. </returns>
        public T GetObject() => CreateNewObject.Invoke();

        /// <summary>
        /// This does nothing.
        /// </summary>
        public void AddObject(T obj) { }

    }//SelfCreatingNonPool
}//DynamicLoadingKit

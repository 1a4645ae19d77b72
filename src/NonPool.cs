namespace DynamicLoadingKit
{

    /// <summary>
    /// It will always create a new object.
    /// </summary>
    /// <typeparam name="T"> The type of the object. </typeparam>
    internal class NonPool<T> : INewObjectHandler<T>
        where T : class
    {
        /// <summary>
        /// Holds no state: HasObject is always false, so callers create every object themselves,
        /// and returned objects are simply dropped.
        /// </summary>
        internal NonPool() { }

        /// <summary>
        /// This will always return false so the calls for <see cref="GetObject"/> and <see cref="AddObject(T)"/> will always create a new object.
        /// </summary>
        public bool HasObject => false;

        /// <summary>
        /// This returns always null. 
        /// </summary>
        /// <returns> Always returns null. </returns>
        public T GetObject() => default;

        /// <summary>
        /// This does nothing.
        /// </summary>
        public void AddObject(T obj) { }
    }
}

using UnityEngine;

namespace DynamicLoadingKit
{
    /// <summary>
    /// As <see cref="NonPool{T}"/> but it is specialized for Transforms and it uses the UnityEngine.Object.Destroy method for deleting them when someone tries to add it back to the pool.
    /// </summary>
    internal class TransformNonPool : ISelfCreatingNewObjectHandler<Transform>
    {
        /// <summary>
        /// Each GetObject makes a new root GameObject; each AddObject destroys the whole GameObject
        /// with its children and components.
        /// </summary>
        internal TransformNonPool() { }

        /// <summary>
        /// It returns a new object. Never returns null.
        /// </summary>
        /// <returns> The object. </returns>
        public Transform GetObject() => new GameObject().transform;

        /// <summary>
        /// It destroys the object.
        /// </summary>
        public void AddObject(Transform obj) => Object.Destroy(obj.gameObject);

    }//TransformNonPool
}//DynamicLoadingKit

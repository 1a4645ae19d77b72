using System.Collections.Generic;
using UnityEngine;

namespace DynamicLoadingKit
{
    /// <summary>
    /// As <see cref="SelfCreatingPool{T}"/> but it is specialized for Transforms and it uses the Object.Destroy method for deleting them when trying to add new Transforms to a full pool.
    /// </summary>
    public class TransformPool : ISelfCreatingNewObjectHandler<Transform>
    {
        private Queue<Transform> pool;

        /// <summary>
        /// The transform object to whom the Transform objects will belong when they are pooled.
        /// </summary>
        private Transform pooledObjectsParent;

        /// <summary>
        /// The maximum amount of Transform objects that this pool can have.
        /// </summary>
        private int maxTransformsAllowedInPool;

        /// <summary>
        /// A maxTransformsAllowedInPool of zero or less means every Transform handed back is
        /// destroyed.
        /// </summary>
        internal TransformPool(Transform pooledObjectsParent, int maxTransformsAllowedInPool)
        {
            pool = new Queue<Transform>();
            this.maxTransformsAllowedInPool = maxTransformsAllowedInPool;
            this.pooledObjectsParent = pooledObjectsParent;
        }

        /// <summary>
        /// It returns a Transform object from the pool, detached from pooledObjectsParent.
        /// If there is none left it will create a new GameObject.
        /// </summary>
        /// <returns> The Transform object. </returns>
        public Transform GetObject()
        {
            Transform t;
            // An empty pool creates a new GameObject at the scene root, with default name and
            // components.
            if (pool.Count > 0)
            {
                t = pool.Dequeue();
                // Detach so a handed-out object no longer moves with pooledObjectsParent; setting
                // parent keeps the world position.
                t.parent = null;
            }//if is not empty
            else t = new GameObject().transform;

            return t;
        }//GetObject

        /// <summary>
        /// It stores the Transform object as a child of pooledObjectsParent,
        /// or destroys it when the pool is full.
        /// Using the pool size you can keep your performance better or you can choose an amount closer
        /// to the amount of objects that you will create, and so, you will be the one deciding how much memory usage you have
        /// and for what you compromise the performance.
        /// </summary>
        /// <param name="obj"> The Transform object to store. </param>
        public void AddObject(Transform obj)
        {
            // The cap counts only queued objects, not ones handed out. Object here is
            // UnityEngine.Object; Destroy is deferred to the end of the frame and takes children
            // with it.
            if (pool.Count < maxTransformsAllowedInPool)
            {
                pool.Enqueue(obj);
                // Only reparented, not deactivated; the object stays active under
                // pooledObjectsParent.
                obj.parent = pooledObjectsParent;
            }//if the pool is not full.
            else Object.Destroy(obj.gameObject);//pool full so destroy the obj.
        }//AddObject

    }//TransformPool
}//DynamicLoadingKit

using System;
using UnityEngine;

namespace DynamicLoadingKit
{
    /// <summary>
    /// Which of a grid layer's short-lived objects are kept in pools for reuse instead of being
    /// left to the garbage collector. Serialized by Unity with whatever object holds it; the
    /// initializers are the values a new entry starts with.
    /// </summary>
    [Serializable]
    internal class GridLayerPoolingOptions
    {
        /// <summary>
        /// Pool the per-cell arrays that count a cell's users per level of detail.
        /// </summary>
        [SerializeField]
        internal bool poolCellUserArrays = true;

        /// <summary>
        /// Pool the objects that carry a cell from one level of detail to another.
        /// </summary>
        [SerializeField]
        internal bool poolLODTransitionObjects = true;

        /// <summary>
        /// Pool the arrays that hold a cell's chunks (pooled by array length).
        /// </summary>
        [SerializeField]
        internal bool poolChunkArrays = true;
    }
}

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DynamicLoadingKit {
    /// <summary>
    /// The base class for cell object destroyers.
    /// </summary>
    /// <remarks>
    /// This class was created for user extensibility only. Please use one of the
    /// subclasses that are already made as their instantiation flow has already
    /// been defined and work correctly. This class should be subclassed only if
    /// you need something entirely different.
    /// </remarks>
    public abstract class CellObjectDestroyer : MonoBehaviour {
        /// <summary>
        /// Destroys chunks on the given world cells.
        /// </summary>
        /// <param name="cells">The world cells</param>
        /// <param name="memoryFreeingStrategy">The strategy on which the destroyer should free memory</param>
        public abstract IEnumerator<YieldInstruction> DestroyChunksOnCells<T>(List<T> cells, MemoryFreeingStrategy memoryFreeingStrategy) where T : IDetachableWorldCell;
        /// <summary>
        /// Destroys an entire cell object.
        /// </summary>
        /// <param name="cellObject">The cell object to destroy.</param>
        public abstract IEnumerator<YieldInstruction> DestroyCellObject(GameObject cellObject);
    }
}

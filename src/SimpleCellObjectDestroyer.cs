using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DynamicLoadingKit {
    /// <summary>
    /// A destroyer that does the work without any advanced logic.
    /// </summary>
    /// <see cref="CellObjectDestroyer"/>
    [AddComponentMenu("Dynamic Loading Kit/Secondary Components/Simple cell object Destroyer")]
    public sealed class SimpleCellObjectDestroyer : CellObjectDestroyer {
        /// <summary>
        /// The number of objects that will be destroyed per frame. The destroyer
        /// will search 1 level deep for children of each chunk and destroy those
        /// first before destroying the root chunk object. Both the children and
        /// the root chunk object count towards the total objects destroyed per 
        /// frame.
        /// </summary>
        [SerializeField]
        [Tooltip("The number of objects that will be destroyed per frame. The destroyer will search 1 level deep for " +
                 "children of each chunk and destroy those first before destroying the root chunk object. Both the " +
                 "children and the root chunk object count towards the total objects destroyed per frame.")]
        private int objectsToDestroyPerFrame = 3;

        /// <summary>
        /// Destroys chunks on the given cells.
        /// </summary>
        /// <param name="cells">The cells to destroy chunks on.</param>
        /// <param name="memoryFreeingStrategy">The strategy to free memory.</param>
        public sealed override IEnumerator<YieldInstruction> DestroyChunksOnCells<T>(List<T> cells, MemoryFreeingStrategy memoryFreeingStrategy) {
            int destroyedObjects = 0;
            foreach (T worldCellAsGeneric in cells) {
                IDetachableWorldCell cell = (IDetachableWorldCell)worldCellAsGeneric;
                for (int chunk = 1; chunk <= cell.NumChunks; ++chunk) {
                    GameObject cellObject = cell.DetachCellObjectFromCell(chunk);
                    Transform cellObjectTransform = cellObject.transform;
                    int children = cellObjectTransform.childCount;
                    // Children are visited from the last index down. Index-based access stays in
                    // range this way, and each child is counted against the per-frame budget.
                    for (int i = children - 1; i >= 0; --i) {
                        Destroy(cellObjectTransform.GetChild(i).gameObject);
                        // The counter starts back at zero after each yield, so each frame destroys
                        // at most objectsToDestroyPerFrame objects. A value of zero or less never
                        // matches, so the loop never yields.
                        if (++destroyedObjects == objectsToDestroyPerFrame) {
                            destroyedObjects = 0;
                            yield return null;
                        }
                    }
                    Destroy(cellObject);
                    // Freeing after each chunk also resets the counter, because the unload yield
                    // already ends the frame. The root object counts only under the other
                    // strategies.
                    if (memoryFreeingStrategy == MemoryFreeingStrategy.FreeAfterEachChunk) {
                        destroyedObjects = 0;
                        yield return Resources.UnloadUnusedAssets();
                    }
                    else if (++destroyedObjects == objectsToDestroyPerFrame) {
                        destroyedObjects = 0;
                        yield return null;
                    }
                }
                // The counter carries over between cells, so a frame's budget can be shared across
                // the end of one cell and the start of the next.
                if (memoryFreeingStrategy == MemoryFreeingStrategy.FreeAfterEachCell) {
                    yield return Resources.UnloadUnusedAssets();
                }
            }
            if (memoryFreeingStrategy == MemoryFreeingStrategy.FreeAfterAllCells) {
                yield return Resources.UnloadUnusedAssets();
            }
        }

        /// <summary>
        /// Destroys the entire cell object.
        /// </summary>
        /// <param name="cellObject">The gameObject to destroy.</param>
        public sealed override IEnumerator<YieldInstruction> DestroyCellObject(GameObject cellObject) {
            Transform cellObjectTransform = cellObject.transform;
            int destroyedObjects = 0;
            int children = cellObjectTransform.childCount;
            // Same per-frame batching as the chunk loop, but no memory is freed here and the root
            // object is not counted.
            for (int i = children - 1; i >= 0; --i) {
                Destroy(cellObjectTransform.GetChild(i).gameObject);
                if (++destroyedObjects == objectsToDestroyPerFrame) {
                    destroyedObjects = 0;
                    yield return null;
                }
            }
            Destroy(cellObject);
        }
    }
}

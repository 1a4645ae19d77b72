/*
 * Base component for cell add and remove notifications: subclasses override the virtual callbacks,
 * and the inspector flags, read through get-only properties, tell the caller when to invoke them.
 * Each callback does nothing by default, so a subclass overrides only what it needs. OnCellsAdded
 * and OnCellsRemoved return IEnumerator<YieldInstruction>, so an override can yield
 * YieldInstruction values; OnCellsAddedInSingleFrame is a plain method that finishes in one call.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DynamicLoadingKit {
    public abstract class CellListener : MonoBehaviour, ICellListener {

        [SerializeField] 
        [Tooltip("If enabled, the listener's methods will not be called during LOD transitions. When an LOD transition occurs, technically a cell is deactivated (the old LOD) and a cell is activated (the new LOD), however generally it is better to think of these two cells as the same cell that is just changing its objects out. Therefore, usually you will want to leave this option enabled.\n\nIf, however, you are performing object specific logic, or LOD specific logic, you may want to set this to false so that you can perform this logic when an LOD transition occurs.\n\nAnother scenario where you should disable this option is when using the listener to keep track of loaded/unloaded cells for a culling system, as each LOD can be present in the scene during the LOD transition process, and as such will need to be culled appropriately.")]
        private bool ignoreLODTransitions = true;

        /// <summary>
        /// The two added-cell flags are separate fields, and enabling both asks for two calls per
        /// batch; the tooltips describe how areCellsActive tells them apart.
        /// </summary>
        [SerializeField] 
        [Tooltip("If enabled, this listeners OnCellsAdded and OnCellsAddedInSingleFrame methods will be invoked before the added cells are activated. Activation involves two steps:\n\n1) If the grid layer's Auto Activate Chunks When Adding Cells option is enabled, SetActive(true) is called for each chunk (game object) belonging to each cell.\n\n2) If a Cell Visual Transition Controller is assigned to the grid layer, one of its methods is called to transition each cell's chunks to a visible active state.\n\nNote that the cells will be added to the grid layer's internal collection of cells before this method is called, so at least to the the DLK, they exist, even if they are not visible to the player.\n\nA primary use case for enabling this option is when using a listener in conjuction with a culling system to keep track of which cells are in the scene. If this culling system culls objects by calling SetActive on them, you should enable this option, disable Auto Activate Chunks When Adding Cells on the grid layer, and then activate the chunks yourself when this method is called (but only if they don't need to be culled). This will ensure that the chunks are in the correct starting state to work properly with your culling system.\n\nIt is possible to enable both this option and Invoke On Cells Added Method After Cells Are Activated, in which case the OnCellsAdded method will be called twice for this listener. In this situation, you can use the areCellsActive paramater to figure out which method call is which.")]
        private bool invokeOnCellsAddedMethodBeforeCellsAreActivated = false;

        [SerializeField] 
        [Tooltip("If enabled, this listeners OnCellsAdded and OnCellsAddedInSingleFrame methods will be invoked after the added cells are activated. Activation involves two steps:\n\n1) If the grid layer's Auto Activate Chunks When Adding Cells option is enabled, SetActive(true) is called for each chunk (game object) belonging to each cell.\n\n2) If a Cell Visual Transition Controller is assigned to the grid layer, one of its methods is called to transition each cell's chunks to a visible active state.\n\nNote that the cells will be added to the grid layer's internal collection of cells before this method is called.\n\nIt is possible to enable both this option and Invoke On Cells Added Method Before Cells Are Activated, in which case the OnCellsAdded method will be called twice for this listener. In this situation, you can use the areCellsActive paramater to figure out which method call is which.")]
        private bool invokeOnCellsAddedMethodAfterCellsAreActivated = true;

        /// <summary>
        /// With the default values, added cells are reported only after activation and removed
        /// cells only before deactivation, so an override sees cells while their chunks are still
        /// in the scene.
        /// </summary>
        [SerializeField] 
        [Tooltip("If enabled, this listeners OnCellsRemoved method will be invoked before the removed cells are deactivated. Deactivation involves two steps:\n\n1) If a Cell Visual Transition Controller is assigned to the grid layer, one of its methods is called to transition each cell's chunks to an invisible deactivated state.\n\n2) SetActive(false) is called for each chunk (game object) belonging to each cell.\n\nNote that even though the cells are technically active, they will still be removed from the grid layer's internal collection of cells before this method is called, and so to the DLK, they do not exist as 'active' cells. With that said, they are still visble to the player and so you should probably treat them as active.\n\nIt is possible to enable both this option and Invoke On Cells Removed Method After Cells Are Deactivated, in which case the OnCellsRemoved method will be called twice for this listener. In this situation, you can use the areCellsActive paramater to figure out which method call is which.")]
        private bool invokeOnCellsRemovedMethodBeforeCellsAreDeactivated = true;

        [SerializeField] 
        [Tooltip("If enabled, this listeners OnCellsRemoved method will be invoked after the removed cells are deactivated. Deactivation involves two steps:\n\n1) If a Cell Visual Transition Controller is assigned to the grid layer, one of its methods is called to transition each cell's chunks to an invisible deactivated state.\n\n2) SetActive(false) is called for each chunk (game object) belonging to each cell.\n\nIf the OnCellsRemoved method is invoked as a response to this option being enabled, it is guaranteed that the chunks of the cells will be fully deactivated (i.e., not visible to the player). If using a culling system, it is at this point that you would want to remove the cells from your internal collection of cells that need to be monitored.\n\nIt is possible to enable both this option and Invoke On Cells Removed Method After Cells Are Deactivated, in which case the OnCellsRemoved method will be called twice for this listener. In this situation, you can use the areCellsActive paramater to figure out which method call is which.")]
        private bool invokeOnCellsRemovedMethodAfterCellsAreDeactivated = false;

        /// <summary>
        /// None of these properties has a setter, and the fields are private, so the choices come
        /// from serialized inspector or prefab data rather than from subclass code at runtime.
        /// </summary>
        public bool IgnoreLODTransitions {
            get { return ignoreLODTransitions; }
        }

        public bool InvokeOnCellsAddedMethodBeforeCellsAreActivated {
            get { return invokeOnCellsAddedMethodBeforeCellsAreActivated; }
        }

        public bool InvokeOnCellsAddedMethodAfterCellsAreActivated {
            get { return invokeOnCellsAddedMethodAfterCellsAreActivated; }
        }

        public bool InvokeOnCellsRemovedMethodBeforeCellsAreDeactivated {
            get { return invokeOnCellsRemovedMethodBeforeCellsAreDeactivated; }
        }

        public bool InvokeOnCellsRemovedMethodAfterCellsAreDeactivated {
            get { return invokeOnCellsRemovedMethodAfterCellsAreDeactivated; }
        }

        /// <summary>
        /// The base version ends at once with yield break, so iterating it produces no steps. An
        /// override may yield its own instructions, and it receives areCellsActive and the two
        /// batch integers on every call.
        /// </summary>
        public virtual IEnumerator<YieldInstruction> OnCellsRemoved(ReadOnlyList<WorldCell> cells, bool areCellsActive, int batchNumber, int totalBatchesToExpect) {
            yield break;
        }

        /// <summary>
        /// Same empty iterator form as OnCellsRemoved, so a subclass that only cares about removals
        /// needs no override here.
        /// </summary>
        public virtual IEnumerator<YieldInstruction> OnCellsAdded(ReadOnlyList<WorldCell> cells, bool areCellsActive, int batchNumber, int totalBatchesToExpect) {
            yield break;
        }

        /// <summary>
        /// Non-iterator counterpart that returns normally with an empty body, for overrides whose
        /// work needs no yielding.
        /// </summary>
        public virtual void OnCellsAddedInSingleFrame(ReadOnlyList<WorldCell> cells, bool areCellsActive, int batchNumber, int totalBatchesToExpect) { }
    }
}

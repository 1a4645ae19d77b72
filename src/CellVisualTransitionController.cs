using System.Collections.Generic;
using UnityEngine;

namespace DynamicLoadingKit
{
    /// <summary>
    /// The base class for cell visual transition controllers. Set one on a grid layer to change
    /// how cells look while they are activated, deactivated or swapped for another level of
    /// detail (for example, fading their chunks in and out).
    /// </summary>
    /// <remarks>
    /// The grid layer runs the returned enumerators to the end, yielding what they yield, so a
    /// transition may take several frames. Chunks of cells being activated are already active
    /// when a transition to the activated state starts; chunks of cells being deactivated are
    /// deactivated only after the transition to the deactivated state has finished.
    /// </remarks>
    public abstract class CellVisualTransitionController : MonoBehaviour
    {
        #region Properties
        /// <summary>
        /// When true, the grid layer only hands over cells whose LOD uses game objects, and uses
        /// <see cref="TransitionBetweenLevelsOfDetail"/> only when both LODs use game objects.
        /// </summary>
        public abstract bool OnlyTransitionCellsUsingGameObjects
        {
            get;
        }
        #endregion

        #region Transitions
        /// <summary>
        /// Puts the cells in their final, activated (visible) state within the current frame.
        /// Used for the starting cells.
        /// </summary>
        /// <param name="cells">The cells just activated, all of one LOD.</param>
        /// <param name="cellsUseGameObjects">True when the cells' chunks are game objects.</param>
        public abstract void ImmediatelyTransitionToActivatedState(ReadOnlyList<WorldCell> cells, bool cellsUseGameObjects);

        /// <summary>
        /// Transitions the cells from the deactivated to the activated (visible) state.
        /// </summary>
        /// <param name="cells">The cells being activated, all of one LOD.</param>
        /// <param name="cellsUseGameObjects">True when the cells' chunks are game objects.</param>
        public abstract IEnumerator<YieldInstruction> TransitionToActivatedState(ReadOnlyList<WorldCell> cells, bool cellsUseGameObjects);

        /// <summary>
        /// Transitions the cells from the activated to the deactivated (invisible) state.
        /// </summary>
        /// <param name="cells">The cells being deactivated, all of one LOD.</param>
        /// <param name="cellsUseGameObjects">True when the cells' chunks are game objects.</param>
        public abstract IEnumerator<YieldInstruction> TransitionToDeactivatedState(ReadOnlyList<WorldCell> cells, bool cellsUseGameObjects);

        /// <summary>
        /// Transitions cells whose level of detail changed: the cells of the old LOD to the
        /// deactivated state while the cells of the new LOD go to the activated state.
        /// </summary>
        /// <param name="transitionFrom">The cells of the LOD being left.</param>
        /// <param name="transitionFromUsesGameObjects">True when the chunks of <paramref name="transitionFrom"/> are game objects.</param>
        /// <param name="transitionTo">The cells of the LOD being entered.</param>
        /// <param name="transitionToUsesGameObjects">True when the chunks of <paramref name="transitionTo"/> are game objects.</param>
        public abstract IEnumerator<YieldInstruction> TransitionBetweenLevelsOfDetail(ReadOnlyList<WorldCell> transitionFrom, bool transitionFromUsesGameObjects, ReadOnlyList<WorldCell> transitionTo, bool transitionToUsesGameObjects);
        #endregion
    }
}

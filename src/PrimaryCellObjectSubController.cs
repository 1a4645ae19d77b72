using System.Collections.Generic;
using UnityEngine;

namespace DynamicLoadingKit
{
    /// <summary>
    /// The base class for primary cell object sub controllers: the components a
    /// <see cref="GridLayer"/> asks for the objects of its cells. A sub controller gets new cell
    /// objects through its <see cref="CellObjectLoader"/> and gets rid of the objects of
    /// deactivated cells, through its <see cref="CellObjectDestroyer"/> when one is set.
    /// </summary>
    /// <remarks>
    /// Each LOD that uses game objects is registered with <see cref="Register"/>, which registers it
    /// with the loader as well. The sub controller ID handed back is what the grid layer passes to
    /// every other call; the sub controller maps it to the loader ID of the registration.
    /// </remarks>
    public abstract class PrimaryCellObjectSubController : MonoBehaviour
    {
        #region Fields
        /// <summary>
        /// Loads the objects of cells and attaches them to the cells.
        /// </summary>
        [SerializeField, Tooltip("Loads the objects of cells and attaches them to the cells.")]
        internal CellObjectLoader cellObjectLoader = null;
        /// <summary>
        /// Optional. When set, it destroys the objects of deactivated cells and frees memory by the
        /// <see cref="memoryFreeingStrategy"/>.
        /// </summary>
        [SerializeField, Tooltip("Optional. When set, it destroys the objects of deactivated cells and frees memory by the Memory Freeing Strategy.")]
        internal CellObjectDestroyer cellObjectDestroyer = null;
        /// <summary>
        /// When unused memory is freed while the objects of deactivated cells are destroyed.
        /// </summary>
        [SerializeField, Tooltip("When unused memory is freed while the objects of deactivated cells are destroyed.")]
        internal MemoryFreeingStrategy memoryFreeingStrategy = MemoryFreeingStrategy.DontFreeMemory;

        Registry<SubControllerUser> registeredUsers = new Registry<SubControllerUser>();
        YieldInstruction yieldOrContinue = new YieldOrContinue();
        #endregion

        #region Properties
        /// <summary>
        /// When unused memory is freed while the objects of deactivated cells are destroyed. The
        /// same value as <see cref="memoryFreeingStrategy"/>.
        /// </summary>
        public MemoryFreeingStrategy MemoryFreeingStrategy
        {
            get { return memoryFreeingStrategy; }
        }

        /// <summary>
        /// True when the cell object loader needs the starting cells handed to
        /// <see cref="PerformSingleFrameAttachmentPreloading"/> before
        /// <see cref="AttachCellChunksToCellsInSingleFrame"/> is called for them.
        /// </summary>
        public bool IsSingleFrameAttachmentPreloadingRequired
        {
            get { return cellObjectLoader.IsSingleFrameAttachmentPreloadRequired; }
        }

        /// <summary>
        /// The registrations with this sub controller, indexed by sub controller ID.
        /// </summary>
        protected Registry<SubControllerUser> RegisteredUsers
        {
            get { return registeredUsers; }
        }

        /// <summary>
        /// Yield this to let the World's execution controller decide whether the work goes on in
        /// the same frame or waits for the next one.
        /// </summary>
        protected YieldInstruction YieldOrContinue
        {
            get { return yieldOrContinue; }
        }
        #endregion

        #region Registration
        /// <summary>
        /// Registers an LOD group with this sub controller and with its cell object loader.
        /// </summary>
        /// <param name="LODGroup">The LOD group whose cell objects this sub controller will handle.</param>
        /// <param name="primaryCellObjectSubControllerID">The ID to pass to the other methods for
        /// this group, and to <see cref="DeRegister"/> when the group no longer uses this sub
        /// controller.</param>
        public void Register(ILODGroup LODGroup, out int primaryCellObjectSubControllerID)
        {
            int loaderID;
            cellObjectLoader.Register(LODGroup, out loaderID);
            primaryCellObjectSubControllerID = registeredUsers.Register(new SubControllerUser(loaderID));
        }

        /// <summary>
        /// Removes the registration made under <paramref name="primaryCellObjectSubControllerID"/>,
        /// here and with the cell object loader.
        /// </summary>
        public void DeRegister(int primaryCellObjectSubControllerID)
        {
            cellObjectLoader.DeRegister(registeredUsers[primaryCellObjectSubControllerID].LoaderID);
            registeredUsers.DeRegister(primaryCellObjectSubControllerID);
        }
        #endregion

        #region Attaching And Detaching
        /// <summary>
        /// Hands the cells to the cell object loader so their chunks are on their way before
        /// <see cref="AttachCellChunksToCellsInSingleFrame"/> is called for them.
        /// </summary>
        /// <param name="cells">The starting cells of the registered LOD group.</param>
        /// <param name="primaryCellObjectSubControllerID">The ID given by <see cref="Register"/>.</param>
        public void PerformSingleFrameAttachmentPreloading<T>(List<T> cells, int primaryCellObjectSubControllerID) where T : IAttachableWorldCell
        {
            cellObjectLoader.PerformSingleFrameAttachmentPreload(cells, registeredUsers[primaryCellObjectSubControllerID].LoaderID);
        }

        /// <summary>
        /// Attaches the chunks of the cells to them within the current frame.
        /// </summary>
        /// <param name="cells">The cells to attach chunks to.</param>
        /// <param name="primaryCellObjectSubControllerID">The ID given by <see cref="Register"/>.</param>
        public abstract void AttachCellChunksToCellsInSingleFrame<T>(List<T> cells, int primaryCellObjectSubControllerID) where T : IAttachableWorldCell;

        /// <summary>
        /// Gets the chunks of the cells and attaches them to the cells over as many steps as
        /// needed.
        /// </summary>
        /// <param name="cells">The cells to attach chunks to.</param>
        /// <param name="primaryCellObjectSubControllerID">The ID given by <see cref="Register"/>.</param>
        public abstract IEnumerator<YieldInstruction> AttachCellChunksToCells<T>(List<T> cells, int primaryCellObjectSubControllerID) where T : IAttachableWorldCell;

        /// <summary>
        /// Detaches the chunks of deactivated cells and disposes of them, freeing memory by the
        /// <see cref="MemoryFreeingStrategy"/>.
        /// </summary>
        /// <param name="deactivatedCells">The cells whose chunks are no longer needed.</param>
        /// <param name="primaryCellObjectSubControllerID">The ID given by <see cref="Register"/>.</param>
        public abstract IEnumerator<YieldInstruction> DetachAndProcessCellObjectsFromDeactivatedCells<T>(List<T> deactivatedCells, int primaryCellObjectSubControllerID) where T : IDetachableWorldCell;
        #endregion

        #region Helper Classes
        /// <summary>
        /// One registration with the sub controller.
        /// </summary>
        protected sealed class SubControllerUser
        {
            /// <summary>
            /// The ID the registration has with the sub controller's cell object loader.
            /// </summary>
            public int LoaderID
            {
                get;
                private set;
            }

            public SubControllerUser(int loaderID)
            {
                LoaderID = loaderID;
            }
        }
        #endregion
    }
}

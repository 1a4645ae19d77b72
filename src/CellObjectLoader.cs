using System.Collections.Generic;
using UnityEngine;

namespace DynamicLoadingKit
{
    /// <summary>
    /// The base class for cell object loaders: components that bring the objects of cells (one
    /// per chunk) into the scene and attach them to their world cells.
    /// </summary>
    /// <remarks>
    /// A loader serves any number of LOD groups. Each group is registered through
    /// <see cref="Register"/> (normally by a <see cref="PrimaryCellObjectSubController"/>), which
    /// creates a <see cref="CellObjectLoaderUser"/> for it via <see cref="CreateNewUser"/> and
    /// hands back a loader ID. Every load and attach call passes that ID so the loader can find the
    /// group's user in <see cref="RegisteredUsers"/>.
    /// </remarks>
    public abstract class CellObjectLoader : MonoBehaviour
    {
        #region Properties
        /// <summary>
        /// The users registered with this loader, indexed by loader ID.
        /// </summary>
        protected Registry<CellObjectLoaderUser> RegisteredUsers
        {
            get { return registeredUsers; }
        }

        /// <summary>
        /// When true, cells that must be attached in a single frame (the starting cells) have to
        /// be handed to <see cref="PerformSingleFrameAttachmentPreload"/> before
        /// <see cref="AttachCellChunksToCellsInSingleFrame"/> is called for them, at least a
        /// frame earlier.
        /// </summary>
        public abstract bool IsSingleFrameAttachmentPreloadRequired
        {
            get;
        }
        #endregion

        #region Fields
        Registry<CellObjectLoaderUser> registeredUsers = new Registry<CellObjectLoaderUser>();
        #endregion

        #region Registration
        /// <summary>
        /// Registers an LOD group with this loader.
        /// </summary>
        /// <param name="LODGroup">The LOD group whose cell objects will be loaded.</param>
        /// <param name="loaderID">The ID to pass to the load and attach methods for this group, and
        /// to <see cref="DeRegister"/> when the group no longer uses this loader.</param>
        public void Register(ILODGroup LODGroup, out int loaderID)
        {
            loaderID = registeredUsers.Register(CreateNewUser(LODGroup));
        }

        /// <summary>
        /// Removes the registration made under <paramref name="loaderID"/>. The ID may be handed
        /// out again by a later registration.
        /// </summary>
        public void DeRegister(int loaderID)
        {
            registeredUsers.DeRegister(loaderID);
        }

        /// <summary>
        /// Creates the per-group state this loader keeps for a newly registered LOD group.
        /// </summary>
        protected abstract CellObjectLoaderUser CreateNewUser(ILODGroup LODGroup);
        #endregion

        #region Loading And Attaching
        /// <summary>
        /// Starts loading every chunk of <paramref name="cells"/> so that
        /// <see cref="AttachCellChunksToCellsInSingleFrame"/> can attach them later without
        /// waiting. Only called when <see cref="IsSingleFrameAttachmentPreloadRequired"/> is true.
        /// </summary>
        /// <param name="cells">The cells whose chunks are needed.</param>
        /// <param name="loaderID">The ID given by <see cref="Register"/> for the cells' LOD group.</param>
        public abstract void PerformSingleFrameAttachmentPreload<T>(List<T> cells, int loaderID) where T : IAttachableWorldCell;

        /// <summary>
        /// Attaches the chunks of <paramref name="cells"/> to them within the current frame. Where a
        /// preload is required, the cells must have been preloaded first.
        /// </summary>
        /// <param name="cells">The cells to attach chunks to.</param>
        /// <param name="loaderID">The ID given by <see cref="Register"/> for the cells' LOD group.</param>
        public abstract void AttachCellChunksToCellsInSingleFrame<T>(List<T> cells, int loaderID) where T : IAttachableWorldCell;

        /// <summary>
        /// Loads the chunks of <paramref name="cells"/> and attaches them to their cells over as
        /// many steps as needed. Run the enumerator to the end, yielding what it yields.
        /// </summary>
        /// <param name="cells">The cells to load and attach chunks for.</param>
        /// <param name="loaderID">The ID given by <see cref="Register"/> for the cells' LOD group.</param>
        public abstract IEnumerator<YieldInstruction> LoadAndAttachCellChunksToCells<T>(List<T> cells, int loaderID) where T : IAttachableWorldCell;
        #endregion
    }
}

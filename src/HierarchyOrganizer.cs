using UnityEngine;


namespace DynamicLoadingKit
{
    /// <summary>
    /// Extend this class to change how cell objects are added to / removed from the scene / hierarchy.
    /// 
    /// <para>Chunks added to this are not positioned relative to the World itself, but to the world's hierarchy grid root. World shifting has not undergone integration testing with this system.</para>
    /// </summary>
    public abstract class HierarchyOrganizer : MonoBehaviour
    {
        #region Fields
        /// <summary>
        /// The minimum number of chunks that will be added to the hierarchy in a single frame. Once this number is reached, the DLK will query the World's ExecutionController via <see cref="ExecutionController.ShouldContinueExecuting"/> to see if another Add Chunk cycle should be run, or if the add chunk process should yield for a frame. 
        /// </summary>
        [SerializeField, Tooltip("The minimum number of chunks that will be added to the hierarchy in a single frame. Once this number is reached, the DLK will query the World's ExecutionController via ShouldContinueExecuting to see if another Add Chunk cycle should be run, or if the add chunk process should yield for a frame.")]
        private int minChunksToAddPerFrame = 10;
        /// <summary>
        /// The minimum number of chunks that will be removed from the hierarchy in a single frame. Once this number is reached, the DLK will query the World's ExecutionController via <see cref="ExecutionController.ShouldContinueExecuting"/> to see if another Remove Chunk cycle should be run, or if the remove chunk process should yield for a frame.
        /// </summary>
        [SerializeField, Tooltip("The minimum number of chunks that will be removed from the hierarchy in a single frame. Once this number is reached, the DLK will query the World's ExecutionController via ShouldContinueExecuting to see if another Remove Chunk cycle should be run, or if the remove chunk process should yield for a frame.")]
        private int minChunksToRemovePerFrame = 10;
        #endregion


        #region Properties
        /// <summary>
        /// When DLK attempts to add cell objects to the hierarchy, it will add this many chunks to the hierarchy, then query its <see cref="ExecutionController"/> to determine if its allowed to add more cell objects to the hierarchy, or if it should yield until the next frame. It will continue to add and check if its allowed to continue until all cells are added to the hierarchy, or if no cells are added to the hierarchy.
        /// 
        /// <para>For example, if <c>MinChunksToAddPerFrame</c> is set to 10, and until the next frame the DLK must add 27 chunks to the cell, it will follow this pattern:</para>
        /// 
        /// <para>(Frame 1) 10 Chunks Added -> Check Execution Controller -> OK (Continue)
        /// 10 Chunks Added -> Check Execution Controller -- NO (Yield)</para>
        /// 
        /// <para>(Frame 2) 10 Chunks Added -> Check Execution Controller -> OK (Continue)
        /// 7 Chunks Added -> (No need to check if done, since all chunks added.)</para>
        /// 
        /// <para>This value has an immediate effect on the next add cycle.</para>
        /// </summary>
        /// <value>The minimum number of chunks that will be added to the hierarchy in a single frame. Once this number is reached, the DLK will query the <see cref="ExecutionController.ShouldContinueExecuting"/> via to see if another Add Chunk cycle should be run, or if the add chunk process should yield for a frame.</value>
        public int MinChunksToAddPerFrame
        {
            // Not clamped here; a zero or negative value reaches the add loop unchanged.
            get { return minChunksToAddPerFrame; }
        }

        /// <summary>
        /// The minimum number of chunks that will be removed from the hierarchy in a single frame. Once this number is reached, the DLK will query the World's ExecutionController via <see cref="ExecutionController.ShouldContinueExecuting"/> to see if another Remove Chunk cycle should be run, or if the remove chunk process should yield for a frame.
        /// 
        /// <para>For example, if <c>MinChunksToRemovePerFrame</c> is set to 20, and until the next frame the DLK must remove 53 chunks from the scene (SetActive called on these chunks to <c>false</c>), it will follow this pattern:</para>
        /// 
        /// <para>Chunks to remove with SetActive called: 20 -> Check Execution Controller -> result: (Yes, Continue)
        /// 20 Chunks to remove with SetActive called to false -> Check Execution Controller -> result: No (Yield Until Next Frame)</para>
        /// 
        /// <para>(Next Frame) 20 Chunks to remove with SetActive called to false -> Check Execution Controller -> result: (Yes, Continue)
        /// 13 Chunks to remove with SetActive called to false -> Check Execution Controller -> result: No (Yield Until Next Frame)</para>
        /// 
        /// <para>This value has an immediate effect on the next remove cycle.</para>
        /// </summary>
        /// <value>The minimum chunks to remove per frame.</value>
        public int MinChunksToRemovePerFrame
        {
            get { return minChunksToRemovePerFrame; }
        }

        /// <summary>
        /// The <see cref="World"/> that this <see cref="HierarchyOrganizer"/> is handling chunks for.
        /// </summary>
        /// <value>The parent world.</value>
		protected World World
        {
            get;
            private set;
        }

        protected ISelfCreatingNewObjectHandler<Transform> TransformHandler
        {
            get;
            private set;
        }
        #endregion


        #region Methods used by DLK

        /// <summary>
        /// This method is called by DLK to initialize the instance.
        /// 
        /// <para>Use <see cref="InitializeAdditional"/> to perform additional initialization.</para>
        /// </summary>
        /// <param name="world">The parent World the HierarchyOrganizer instance will handle the cell objects for.</param>
        public void Initialize(World world, ISelfCreatingNewObjectHandler<Transform> transformHandler)
        {
            // Both are set before InitializeAdditional so that overrides can use World and
            // TransformHandler.
            this.World = world;
            TransformHandler = transformHandler;
            
            InitializeAdditional();
        }
        #endregion

        #region Methods to Override

        /// <summary>
        /// DLK calls this method to add the cell chunk to the worlds hierarchy, according to your implementations definition of adding a cell chunk.
        /// </summary>
        /// <param name="chunk">The chunk to be added.</param>
        /// <param name="worldCellChunkBelongsTo">The <see cref="IWorldCell"/> the cell chunk belongs to.</param>
        public abstract void AddChunkToHierarchy(GameObject chunk, IWorldCell worldCellChunkBelongsTo);

        /// <summary>
        /// DLK calls this method when it wishes to remove the specified cell chunks to the scene / hierarchy.
        /// </summary>
        /// <param name="chunk">The chunk to be added.</param>
        /// <param name="worldCellChunkBelongsTo">The <see cref="IWorldCell"/> the cell chunk belongs to.</param>
        public abstract void RemoveChunkFromHierarchy(GameObject chunk, IWorldCell worldCellChunkBelongsTo);

        /// <summary>
        /// Called once at the end of Initialize; the base version does nothing.
        /// </summary>
        protected virtual void InitializeAdditional()
        {
        }
        #endregion


        #region Methods to take care of back-referencing
        /// <summary>
        /// Gets the LOD group name of the WorldGrid the passed <see cref="IWorldCell"/>, using the cell's GridLayer and LevelOfDetail properties. <para>Example: Cell Indexes: RowIndex = 5, ColIndex = 7, LayerIndex = 3, GridLayer = 2, LOD = 4.
        /// </para>
		/// </summary>
		/// <returns>The LOD group name.</returns>
		/// <param name="worldCellThatCellObjectBelongsTo">The <see cref="IWorldCell"/> in question.</param>
		protected string GetLODGroupName(IWorldCell worldCellThatCellObjectBelongsTo)
		{
			// Looks up the grid by the cell's GridLayer and then the LOD name by the cell's
			// LevelOfDetail, so both values must be valid for the world.
			return this.World.GetWorldGridOfGridLayer(worldCellThatCellObjectBelongsTo.GridLayer).GetLODGroupName(worldCellThatCellObjectBelongsTo.LevelOfDetail);
		}

		/// <summary>
		/// Checks if the passed <see cref="IWorldCell"/> is part of a 3D <see cref="WorldGrid"/>.
		/// </summary>
		/// <returns><c>true</c>, if grid layer cell object is on 3Ds has instance, <c>false</c> if the <see cref="WorldGrid"/> is 2D.</returns>
		/// <param name="worldCellThatCellObjectBelongsTo">The <see cref="IWorldCell"/> in question.</param>
		protected bool IsGridLayerCellObjectIsOn3D(IWorldCell worldCellThatCellObjectBelongsTo)
		{
			return this.World.GetWorldGridOfGridLayer(worldCellThatCellObjectBelongsTo.GridLayer).IsWorldGrid3D;
		}

		/// <summary>
		/// Same grid lookup as above, asking whether the cell's level of detail uses chunking.
		/// </summary>
		protected bool DoesLODCellObjectIsPartOfUtilizeChunking(IWorldCell worldCellThatCellObjectBelongsTo)
		{
			return this.World.GetWorldGridOfGridLayer(worldCellThatCellObjectBelongsTo.GridLayer).DoesLODUtilizeChunking(worldCellThatCellObjectBelongsTo.LevelOfDetail);
		}
		#endregion
	}
}

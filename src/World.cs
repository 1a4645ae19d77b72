using System.Collections.Generic;
using UnityEngine;

namespace DynamicLoadingKit
{
    /// <summary>
    /// The World holds the grid layers of a streamed world and drives every operation on them. On
    /// Awake it initializes one grid layer per grid layer state; the active grids then add their
    /// starting cell users and later changes in cell users, which the World processes over frames,
    /// as much each frame as its execution controller allows.
    /// </summary>
    [AddComponentMenu("Dynamic Loading Kit/Main Components/World")]
    public sealed class World : MonoBehaviour
    {
        #region Static Pools
        internal static SelfCreatingPool<WorldCell> worldCellBasePool;
        internal static SelfCreatingPool<WorldCell> worldCellTerrainPool;
        #endregion

        #region Fields
        [SerializeField]
        internal GridLayerState[] gridLayerStates;
        [SerializeField]
        internal GridLayerPoolingOptions gridLayerPoolingOptions = new GridLayerPoolingOptions();
        [SerializeField, Tooltip("Which axes of the world repeat forever.")]
        internal GridValues<bool> endlessAxes = new GridValues<bool>();
        [SerializeField, Tooltip("The 1-based cell of Grid Layer 1 whose minimum corner stands at this game object's position.")]
        internal int originCellRow = 1, originCellColumn = 1, originCellLayer = 1;

        [SerializeField]
        internal PrimaryCellObjectSubController primaryCellObjectSubController;
        [SerializeField]
        internal bool autoActivateChunksWhenAddingCells = true;
        [SerializeField]
        internal int maxChunkActivationsPerFrame = 10;
        [SerializeField]
        internal bool setGameObjectLayer = false;
        [SerializeField]
        internal bool setChildGOLayers = true;
        [SerializeField]
        internal int goLayer = 0;
        [SerializeField]
        internal bool setGameObjectTag = false;
        [SerializeField]
        internal bool setChildGOTags = false;
        [SerializeField]
        internal string goTag = "Untagged";
        [SerializeField]
        internal bool setTerrainNeighbors = true;
        [SerializeField]
        internal int terrainGroupingID = 0;

        [SerializeField]
        private HierarchyOrganizer hierarchyOrganizer;
        [SerializeField]
        private ExecutionController executionController;
        [SerializeField]
        private WorldShifter worldShifter;
        [SerializeField]
        internal WorldResetStrategy worldResetStrategy = WorldResetStrategy.ShiftWorld;

        private GridLayer[] gridLayers;
        private bool initialized;
        private readonly List<IWorldUser> worldUsers = new List<IWorldUser>();
        private readonly IExecutionController defaultExecutionController = new DefaultExecutionController();

        // The coroutine driver: operations run one after another, each to its end.
        private readonly Queue<IEnumerator<YieldInstruction>> operations = new Queue<IEnumerator<YieldInstruction>>();
        private IEnumerator<YieldInstruction> runningOperation;
        private AsyncOperation awaitedOperation;
        #endregion

        #region Properties
        public HierarchyOrganizer HierarchyOrganizer { get { return hierarchyOrganizer; } }

        internal IExecutionController ExecutionController
        {
            get { return executionController != null ? executionController : defaultExecutionController; }
        }

        /// <summary>The number of grid layers.</summary>
        public int GridLayers { get { return gridLayers.Length; } }

        internal GridLayer this[int gridLayerIndex_zeroBased] { get { return gridLayers[gridLayerIndex_zeroBased]; } }

        private WorldState State { get; set; }

        /// <summary>True while an operation runs or waits to run.</summary>
        internal bool IsBusy { get { return runningOperation != null || operations.Count > 0; } }
        #endregion

        #region MonoBehaviour Messages
        private void Awake()
        {
            List<string> errorList = new List<string>();
            gridLayers = new GridLayer[gridLayerStates.Length];
            Cell baseLayerOriginCell = new Cell(originCellRow - 1, originCellColumn - 1, originCellLayer - 1);

            for (int i = 0; i < gridLayerStates.Length; i++)
            {
                GridLayerState state = gridLayerStates[i];
                GridLODDetails[] lods = state.worldGrid.gridLODDetails;
                state.groupNames = new string[lods.Length];
                for (int lod = 0; lod < lods.Length; lod++)
                {
                    lods[lod].Initialize(state.worldGrid, lod + 1);
                    state.groupNames[lod] = lods[lod].GroupName;
                }

                gridLayers[i] = new GridLayer();
                try
                {
                    gridLayers[i].Initialize(this, i, state, gridLayerPoolingOptions, endlessAxes, i == 0 ? null : gridLayers[0], baseLayerOriginCell, errorList);
                }
                catch (WorldGridMismatchException e)
                {
                    errorList.Add(e.Message);
                }

                if (errorList.Count > 0)
                {
                    foreach (string error in errorList)
                        Debug.LogError(error);
                    enabled = false;
                    return;
                }
            }

            if (hierarchyOrganizer != null)
                hierarchyOrganizer.Initialize(this, new TransformNonPool());
            initialized = true;
        }

        private void Update()
        {
            // Runs once, after the Start of every active grid that added its starting users.
            if (State == WorldState.Uninitialized)
            {
                State = WorldState.ProcessingRequest;
                operations.Enqueue(AddStartingCells());
            }

            if (IsBusy && ExecutionController.ShouldStartExecuting())
                RunOperations();
        }

        private void OnDestroy()
        {
            if (!initialized)
                return;

            runningOperation = null;
            operations.Clear();

            if (State != WorldState.Uninitialized)
            {
                foreach (GridLayer gridLayer in gridLayers)
                {
                    IEnumerator<YieldInstruction> removeAllCells = gridLayer.RemoveAllCells();
                    while (removeAllCells.MoveNext()) { }
                }
            }

            foreach (GridLayer gridLayer in gridLayers)
                gridLayer.DeRegisterAllLODsWithSubController();

            foreach (IWorldUser user in worldUsers.ToArray())
                user.OnWorldDestroyed();
        }
        #endregion

        #region World Users
        public void Register(IWorldUser worldUser)
        {
            if (!worldUsers.Contains(worldUser))
                worldUsers.Add(worldUser);
        }

        public void DeRegister(IWorldUser worldUser)
        {
            worldUsers.Remove(worldUser);
        }

        /// <summary>
        /// Whether starting cell users may still be added with the grid layers'
        /// AddStartingCellUser(s)_ZeroBased; afterwards, users are added through changeInCellUsers.
        /// </summary>
        internal bool AcceptsStartingCellUsers { get { return State == WorldState.Uninitialized; } }

        /// <summary>
        /// Processes the changes in cell users that active grids placed in the grid layers'
        /// changeInCellUsers, after any operation already waiting.
        /// </summary>
        internal void ProcessChangesInCellUsers()
        {
            operations.Enqueue(AddAndRemoveCellUsers());
        }

        /// <summary>
        /// Resets the world so that the given 1-based endless grid cell of Grid Layer 1 becomes
        /// its origin cell (its minimum corner moves to this game object's position), once every
        /// registered world user is ready. The cells that are loaded stay loaded.
        /// </summary>
        public void ResetWorld(int originCellRow, int originCellColumn, int originCellLayer)
        {
            operations.Enqueue(ResetWorldOperation(new Cell(originCellRow - 1, originCellColumn - 1, originCellLayer - 1)));
        }

        /// <summary>
        /// Gives a level of detail of a grid layer (both 1-based) a new group name and replaces
        /// that LOD's loaded objects with the objects of the new group.
        /// </summary>
        public void ChangeGroupNameOfLOD(int gridLayer, int levelOfDetail, string newGroupName)
        {
            operations.Enqueue(ChangeGroupNameOperation(gridLayer - 1, levelOfDetail - 1, newGroupName));
        }
        #endregion

        #region Operations
        private IEnumerator<YieldInstruction> AddStartingCells()
        {
            foreach (GridLayer gridLayer in gridLayers)
                gridLayer.OnFinishedAddingStartingCellUsers();

            // Chunks requested by a single frame preload arrive on the next frame.
            yield return null;

            foreach (GridLayer gridLayer in gridLayers)
            {
                if (gridLayer.DoStartingCellsNeedToBeActivated)
                    gridLayer.ActivateStartingCells();
            }

            State = WorldState.Idle;
        }

        private IEnumerator<YieldInstruction> AddAndRemoveCellUsers()
        {
            State = WorldState.UpdatingWorldWithoutReset;

            foreach (GridLayer gridLayer in gridLayers)
            {
                if (gridLayer.changeInCellUsers.Count == 0)
                    continue;

                IEnumerator<YieldInstruction> e = gridLayer.AddAndRemoveCellUsers();
                while (e.MoveNext())
                    yield return e.Current;

                e = gridLayer.ActivateWorldCells();
                while (e.MoveNext())
                    yield return e.Current;
            }

            State = WorldState.Idle;
        }

        private IEnumerator<YieldInstruction> ResetWorldOperation(Cell newOriginCellOfBaseLayer)
        {
            State = WorldState.UpdatingWorldWithReset;

            foreach (IWorldUser user in worldUsers.ToArray())
            {
                while (!user.IsReadyForWorldReset())
                    yield return null;
            }

            GridLayer baseLayer = gridLayers[0];
            Vector3 shiftAmount = transform.position - GetPositionOfEndlessGridCellUsingTheoreticalInputLayerOriginCell_ZeroBased(newOriginCellOfBaseLayer, baseLayer.ZeroBasedOriginCell, baseLayer);

            ReadOnlyArray<Cell> newOriginCells = new ReadOnlyArray<Cell>(gridLayers.Length);
            ReadOnlyArray<Cell> endlessGridCellShifts = new ReadOnlyArray<Cell>(gridLayers.Length);
            for (int i = 0; i < gridLayers.Length; i++)
            {
                gridLayers[i].PrepGridLayerForWorldReset(newOriginCellOfBaseLayer);
                newOriginCells.array[i] = gridLayers[i].OneBasedOriginCell;
                endlessGridCellShifts.array[i] = gridLayers[i].EndlessGridCellShift;
            }

            IEnumerator<YieldInstruction> e;
            if (worldResetStrategy == WorldResetStrategy.ShiftWorld)
            {
                foreach (GridLayer gridLayer in gridLayers)
                {
                    e = gridLayer.PreWorldShifterReset(shiftAmount);
                    while (e.MoveNext())
                        yield return e.Current;
                }

                if (worldShifter == null)
                    worldShifter = gameObject.AddComponent<DLKDefaultWorldShifter>();

                e = worldShifter.ShiftWorld(this, shiftAmount);
                while (e.MoveNext())
                    yield return e.Current;

                foreach (GridLayer gridLayer in gridLayers)
                {
                    e = gridLayer.PostWorldShifterReset();
                    while (e.MoveNext())
                        yield return e.Current;
                }

                e = TellUsersWorldWasReset(shiftAmount, newOriginCells, endlessGridCellShifts);
                while (e.MoveNext())
                    yield return e.Current;
            }
            else
            {
                foreach (GridLayer gridLayer in gridLayers)
                {
                    e = gridLayer.ResetWorldViaDuplication_Phase1(shiftAmount);
                    while (e.MoveNext())
                        yield return e.Current;
                }

                // The users move into the new world before its cells are activated.
                e = TellUsersWorldWasReset(shiftAmount, newOriginCells, endlessGridCellShifts);
                while (e.MoveNext())
                    yield return e.Current;

                foreach (GridLayer gridLayer in gridLayers)
                {
                    e = gridLayer.ResetWorldViaDuplication_Phase2();
                    while (e.MoveNext())
                        yield return e.Current;
                }

                foreach (GridLayer gridLayer in gridLayers)
                {
                    if (!gridLayer.PreResetWorldNeedsToBeDestroyed)
                        continue;

                    e = gridLayer.RemovePreResetWorld();
                    while (e.MoveNext())
                        yield return e.Current;
                }
            }

            foreach (IWorldUser user in worldUsers.ToArray())
                user.OnOriginCellsChanged(newOriginCells);

            State = WorldState.Idle;
        }

        private IEnumerator<YieldInstruction> TellUsersWorldWasReset(Vector3 shiftAmount, ReadOnlyArray<Cell> newOriginCells, ReadOnlyArray<Cell> endlessGridCellShifts)
        {
            foreach (IWorldUser user in worldUsers.ToArray())
            {
                if (user.UseFastOnWorldResetMethod)
                {
                    user.OnWorldResetCompleteFast(shiftAmount, newOriginCells, endlessGridCellShifts);
                }
                else
                {
                    IEnumerator<YieldInstruction> e = user.OnWorldResetCompleteSlow(shiftAmount, newOriginCells, endlessGridCellShifts);
                    while (e.MoveNext())
                        yield return e.Current;
                }
            }
        }

        private IEnumerator<YieldInstruction> ChangeGroupNameOperation(int gridLayerIndex, int lodIndex, string newGroupName)
        {
            State = WorldState.ProcessingRequest;

            gridLayerStates[gridLayerIndex].groupNames[lodIndex] = newGroupName;
            IEnumerator<YieldInstruction> e = gridLayers[gridLayerIndex].RefreshLODWithNewGroupNameObjects(lodIndex);
            while (e.MoveNext())
                yield return e.Current;

            State = WorldState.Idle;
        }

        /// <summary>
        /// Steps the running operation. After a YieldOrContinue (or the end of an operation) it
        /// goes on in the same frame while the execution controller allows it; null waits for the
        /// next frame and an AsyncOperation until it is done.
        /// </summary>
        private void RunOperations()
        {
            while (true)
            {
                if (awaitedOperation != null)
                {
                    if (!awaitedOperation.isDone)
                        return;
                    awaitedOperation = null;
                }

                if (runningOperation == null)
                {
                    if (operations.Count == 0)
                        return;
                    runningOperation = operations.Dequeue();
                }

                if (!runningOperation.MoveNext())
                {
                    runningOperation = null;
                }
                else
                {
                    YieldInstruction instruction = runningOperation.Current;
                    if (instruction is AsyncOperation)
                        awaitedOperation = (AsyncOperation)instruction;
                    if (!(instruction is YieldOrContinue))
                        return;
                }

                if (!ExecutionController.ShouldContinueExecuting())
                    return;
            }
        }
        #endregion

        #region Grid Queries
        public WorldGridBase GetWorldGridOfGridLayer(int gridLayer)
        {
            return gridLayerStates[gridLayer - 1].worldGrid;
        }

        /// <summary>
        /// The position of the minimum corner of an endless grid cell, when originCell (on the
        /// same grid layer) has its minimum corner at this game object's position.
        /// </summary>
        internal Vector3 GetPositionOfEndlessGridCellUsingTheoreticalInputLayerOriginCell_ZeroBased(Cell cellOnEndlessGrid, Cell originCell, GridLayer gridLayer)
        {
            WorldGridBase worldGrid = gridLayer.WorldGrid;
            return transform.position + worldGrid.GetOffsetOfEndlessGridCell_ZeroBased(cellOnEndlessGrid) - worldGrid.GetOffsetOfEndlessGridCell_ZeroBased(originCell);
        }

        /// <summary>
        /// The endless grid cell of the grid layer whose area holds the position.
        /// </summary>
        internal Cell GetEndlessGridCellAtPosition_ZeroBased(Vector3 position, GridLayer gridLayer)
        {
            WorldGridBase worldGrid = gridLayer.WorldGrid;
            return worldGrid.GetEndlessGridCellAtOffset_ZeroBased(position - transform.position + worldGrid.GetOffsetOfEndlessGridCell_ZeroBased(gridLayer.ZeroBasedOriginCell));
        }
        #endregion
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace DynamicLoadingKit
{
    /// <summary>
    /// Put this on the player. For each grid layer of the World it keeps an inner area of cells
    /// around the player and, through the layer's loading pattern, makes the World load the cells
    /// around that inner area. When the player leaves the inner area, the inner area follows and
    /// the cells that enter or leave the pattern are added or removed.
    /// </summary>
    [AddComponentMenu("Dynamic Loading Kit/Main Components/Active Grid")]
    public sealed class ActiveGrid : MonoBehaviour, IWorldUser
    {
        #region Fields
        [SerializeField]
        internal World world;
        [SerializeField]
        internal LoadingPatternRepository loadingPatternRepository;
        /// <summary>One state a grid layer of the World, in the same order.</summary>
        [SerializeField]
        internal ActiveGridLayerState[] activeGridLayerStates;
        /// <summary>
        /// The IPersistentStateManager component (for example a BinarySerializerPersistentStateManager)
        /// that SaveState writes to and that a start from the saved state reads from.
        /// </summary>
        [SerializeField]
        internal MonoBehaviour persistentStateManager;
        [SerializeField, Tooltip("Start with the inner areas where they were when SaveState was last called, instead of around the player.")]
        internal bool startFromSavedState = false;

        private readonly List<DetailedCell> oldCells = new List<DetailedCell>();
        private readonly List<DetailedCell> newCells = new List<DetailedCell>();
        #endregion

        #region IWorldUser
        public bool UseFastOnWorldResetMethod { get { return true; } }

        public void OnWorldDestroyed()
        {
            world = null;
        }

        /// <summary>
        /// Ready when none of its changes in cell users waits to be processed.
        /// </summary>
        public bool IsReadyForWorldReset()
        {
            for (int layer = 0; layer < activeGridLayerStates.Length; layer++)
            {
                if (world[layer].changeInCellUsers.Count > 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The inner areas already followed the endless grid adjustments when the reset completed,
        /// and nothing else here depends on the origin cells.
        /// </summary>
        public void OnOriginCellsChanged(ReadOnlyArray<Cell> newOriginCells) { }

        /// <summary>
        /// The player moves with the world and each inner area by its layer's endless grid
        /// adjustment, so the same cells stay in the loading patterns.
        /// </summary>
        public void OnWorldResetCompleteFast(Vector3 shiftAmount, ReadOnlyArray<Cell> newOriginCells, ReadOnlyArray<Cell> endlessGridIndexAdjustments)
        {
            transform.position += shiftAmount;
            for (int layer = 0; layer < activeGridLayerStates.Length; layer++)
                activeGridLayerStates[layer].FirstCellInInnerArea += endlessGridIndexAdjustments[layer];
        }

        public IEnumerator<YieldInstruction> OnWorldResetCompleteSlow(Vector3 shiftAmount, ReadOnlyArray<Cell> newOriginCells, ReadOnlyArray<Cell> endlessGridIndexAdjustments)
        {
            OnWorldResetCompleteFast(shiftAmount, newOriginCells, endlessGridIndexAdjustments);
            yield break;
        }
        #endregion

        #region Persistent State
        /// <summary>
        /// Writes where the inner area of every grid layer stands, and its settings, through the
        /// persistent state manager.
        /// </summary>
        public void SaveState()
        {
            IPersistentStateManager manager = (IPersistentStateManager)persistentStateManager;
            manager.OnBeforeDataSaved();
            foreach (ActiveGridLayerState state in activeGridLayerStates)
                state.SaveState(manager);
            manager.OnAfterDataSaved();
        }

        private void LoadState()
        {
            IPersistentStateManager manager = (IPersistentStateManager)persistentStateManager;
            manager.OnBeforeDataLoaded();
            foreach (ActiveGridLayerState state in activeGridLayerStates)
                state.LoadState(manager);
            manager.OnAfterDataLoaded();
        }
        #endregion

        #region MonoBehaviour Messages
        private void Start()
        {
            // A World whose set-up failed is disabled and takes no users.
            if (!world.enabled)
                return;

            world.Register(this);

            if (startFromSavedState)
                LoadState();

            bool asStartingUsers = world.AcceptsStartingCellUsers;
            for (int layer = 0; layer < activeGridLayerStates.Length; layer++)
            {
                ActiveGridLayerState state = activeGridLayerStates[layer];
                GridLayer gridLayer = world[layer];

                if (state.repositoryIndexOfLoadingPattern >= 0)
                    state.loadingPattern = loadingPatternRepository.GetLoadingPatternByIndex_ZeroBased(state.repositoryIndexOfLoadingPattern);
                else
                    state.loadingPattern = loadingPatternRepository.GetLoadingPatternByID(state.repositoryIDOfLoadingPattern);

                if (!startFromSavedState)
                    state.FirstCellInInnerArea = PlaceInnerArea(state, world.GetEndlessGridCellAtPosition_ZeroBased(transform.position, gridLayer));

                newCells.Clear();
                AddCellsInPattern(state, layer, state.FirstCellInInnerArea, newCells);

                if (asStartingUsers)
                {
                    foreach (DetailedCell detailedCell in newCells)
                        gridLayer.AddStartingCellUser_ZeroBased(detailedCell.cell, detailedCell.lod);
                }
                else
                    AddChangeInCellUsers(gridLayer, newCells, 1);

                state.cellObjectsLoaded = true;
            }
            newCells.Clear();

            if (!asStartingUsers)
                world.ProcessChangesInCellUsers();
        }

        private void Update()
        {
            // Only one change is processed at a time; a player still outside its inner area is
            // looked at again once the World is done.
            if (world == null || world.IsBusy)
                return;

            bool changed = false;
            for (int layer = 0; layer < activeGridLayerStates.Length; layer++)
            {
                ActiveGridLayerState state = activeGridLayerStates[layer];
                if (!state.monitorInnerAreaBoundaries || !state.cellObjectsLoaded)
                    continue;

                GridLayer gridLayer = world[layer];
                Cell playerCell = world.GetEndlessGridCellAtPosition_ZeroBased(transform.position, gridLayer);
                Cell firstCell = state.FirstCellInInnerArea;
                Cell movedFirstCell = new Cell(
                    MoveTowards(firstCell.row, state.loadingPattern.InnerAreaRows, playerCell.row),
                    MoveTowards(firstCell.column, state.loadingPattern.InnerAreaColumns, playerCell.column),
                    gridLayer.WorldGrid.IsWorldGrid3D ? MoveTowards(firstCell.layer, state.loadingPattern.InnerAreaLayers, playerCell.layer) : firstCell.layer);

                if (movedFirstCell == firstCell)
                    continue;

                oldCells.Clear();
                newCells.Clear();
                AddCellsInPattern(state, layer, firstCell, oldCells);
                AddCellsInPattern(state, layer, movedFirstCell, newCells);
                state.FirstCellInInnerArea = movedFirstCell;

                AddChangeInCellUsers(gridLayer, oldCells, -1);
                AddChangeInCellUsers(gridLayer, newCells, 1);
                RemoveCellsWithNoChange(gridLayer);
                changed = true;
            }

            if (changed)
                world.ProcessChangesInCellUsers();
        }

        private void OnDestroy()
        {
            if (world != null)
                world.DeRegister(this);
        }
        #endregion

        #region Inner Area And Cells
        /// <summary>
        /// The first cell of an inner area that has the player's cell in its middle.
        /// </summary>
        private Cell PlaceInnerArea(ActiveGridLayerState state, Cell playerCell)
        {
            LoadingPattern pattern = state.loadingPattern;
            return new Cell(playerCell.row - (pattern.InnerAreaRows - 1) / 2,
                            playerCell.column - (pattern.InnerAreaColumns - 1) / 2,
                            pattern.Is3D ? playerCell.layer - (pattern.InnerAreaLayers - 1) / 2 : playerCell.layer);
        }

        /// <summary>
        /// Moves the first index of an inner area of the given size the least it takes to hold the
        /// player's index.
        /// </summary>
        private static int MoveTowards(int firstIndex, int innerAreaSize, int playerIndex)
        {
            if (playerIndex < firstIndex)
                return playerIndex;
            if (playerIndex >= firstIndex + innerAreaSize)
                return playerIndex - innerAreaSize + 1;
            return firstIndex;
        }

        /// <summary>
        /// Adds the cells of the layer's loading pattern around the inner area that are on the grid.
        /// </summary>
        private void AddCellsInPattern(ActiveGridLayerState state, int layer, Cell firstCellInInnerArea, List<DetailedCell> cells)
        {
            GridLayer gridLayer = world[layer];
            int start = cells.Count;
            Cell keyCell = gridLayer.WorldGrid.ConvertCellOnEndlessGridToCellOnWorldGrid_ZeroBased(firstCellInInnerArea);
            state.loadingPattern.AddCells_ZeroBased(keyCell, firstCellInInnerArea, layer, cells);

            for (int i = cells.Count - 1; i >= start; i--)
            {
                if (!gridLayer.InBoundsChecker.IsCellInBounds(cells[i].cell))
                    cells.RemoveAt(i);
            }
        }

        /// <summary>
        /// Adds one user (or removes one, with a change of -1) per cell at the cell's LOD to the
        /// grid layer's changeInCellUsers.
        /// </summary>
        private static void AddChangeInCellUsers(GridLayer gridLayer, List<DetailedCell> cells, int change)
        {
            foreach (DetailedCell detailedCell in cells)
            {
                int[] usersPerLOD;
                if (!gridLayer.changeInCellUsers.TryGetValue(detailedCell.cell, out usersPerLOD))
                {
                    usersPerLOD = gridLayer.GetUsersPerLODArray();
                    gridLayer.changeInCellUsers.Add(detailedCell.cell, usersPerLOD);
                }
                usersPerLOD[detailedCell.lod] += change;
            }
        }

        /// <summary>
        /// Cells that stay in the pattern at the same LOD net out to no change and are dropped.
        /// </summary>
        private static void RemoveCellsWithNoChange(GridLayer gridLayer)
        {
            List<Cell> unchanged = null;
            foreach (KeyValuePair<Cell, int[]> change in gridLayer.changeInCellUsers)
            {
                bool allZero = true;
                foreach (int users in change.Value)
                    allZero &= users == 0;

                if (allZero)
                    (unchanged ?? (unchanged = new List<Cell>())).Add(change.Key);
            }

            if (unchanged == null)
                return;

            foreach (Cell cell in unchanged)
            {
                gridLayer.ReturnUsersPerLODArray(gridLayer.changeInCellUsers[cell], false);
                gridLayer.changeInCellUsers.Remove(cell);
            }
        }
        #endregion
    }
}

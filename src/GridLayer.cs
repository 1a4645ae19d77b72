using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace DynamicLoadingKit
{
    internal class GridLayer
    {
        #region DLC Members

        // Constants
        private const int DICTIONARY_ADDS_BEFORE_BREAK = 30;
        private const int REPOSITIONS_BEFORE_BREAK     = 10;
        private const int DEACTIVATE_CALLS_BEFORE_BREAK = 20;
        private const int WORLD_CELL_COPIES_BEFORE_BREAK = 15;

        private static Pool<LODTransition> LODTransitionPool;
        private static NonPool<LODTransition> LODTransitionNonPool;

        private static VariableArrayLengthCreator<GameObject> ChunkPool;
        private static VariableArrayLengthCreator<GameObject> ChunkNonPool;

        private TerrainCellNeighborer terrainCellNeighborer;

        private readonly Stack<Transform> transforms = new Stack<Transform>(); // Nothing to fear, this is just a stack . . .
        private readonly Stack<TransformInfo> transformInfos = new Stack<TransformInfo>(); // Nothing to fear about this either, it's just a stack.

        // =======================
        // Cell Change Collections
        // =======================
        private Dictionary<Cell, int[]> startingCellUsers;
        internal Dictionary<Cell, int[]> changeInCellUsers = new Dictionary<Cell, int[]>();
        private Dictionary<Cell, WorldCell> worldCells;

        //Equality Comparer
        private EqualityComparer<Cell> cellComparer;


        // Don't mind this 
        private GridLayerState gridLayerState;
        private IBoundsGenerator boundsGenerator;
        private int levelsOfDetail;

        // Translation Arrays
        private int[] rowTranslationArray;
        private int[] columnTranslationArray;
        private int[] layerTranslationArray;

        // LOD Getters
        private int[] primaryCellObjectSubControllerIDs;

        // ==========================
        // World Cell Pooling/Castoff
        // ==========================
        private ReadOnlyLODIndexedLists<LODTransition>[] lodTransitions;
        private ReadOnlyList<WorldCell> tempCellsRO1, tempCellsRO2;
        private List<WorldCell> tempCellsNRO1;
        private ReadOnlyLODIndexedLists<WorldCell> cellList1;
        private ReadOnlyLODIndexedLists<WorldCell> cellList2;
        private ReadOnlyLODIndexedLists<WorldCell> cellList3;
        private ReadOnlyLODIndexedLists<WorldCell> cellList4;
        private NonReadonlyLODIndexedLists<WorldCell> nonReadonlyList1;
        private NonReadonlyLODIndexedLists<WorldCell> nonReadonlyList2;

        // Object Creators
        private FixedArrayLengthCreator<int> usersPerLODCreator;
        private INewObjectHandler<LODTransition> lodTransitionCreator;
        private VariableArrayLengthCreator<GameObject> chunkCreator;

        // Containers
        private World world;
        internal int layerIndex;

        // LOD Functions
        internal Func<int, bool> DoesLODUseGameObjects;
        internal Func<int, PrimaryCellObjectSubController> GetSubControllerForLOD;
        internal Func<int, bool> AutoActivateLODGameObjects;
        internal Func<int, int> GetMaxChunksToActivateInSingleFrameForLOD;
        internal Func<int, bool> SetTerrainNeighborsForLOD;
        internal Func<int, int> GetTerrainGroupingIDForLOD;
        internal Func<int, bool> SetGOLayerForLOD;
        internal Func<int, int> GetGOLayerForLOD;
        internal Func<int, bool> SetChildGOLayersForLOD;
        internal Func<int, bool> SetGOTagForLOD;
        internal Func<int, string> GetGOTagForLOD;
        internal Func<int, bool> SetChildGOTagsForLOD;
        internal Func<int, SelfCreatingPool<WorldCell>> GetPoolForLOD;

        // Game Object Setters
        private int goLayerToSet;
        private string goTagToSet;
        private Action<GameObject> SetGOLayer;
        private Action<GameObject> SetGOTag;
        private Action<GameObject> SetGOLayerAndTag;

        // Properties
        internal bool AreAllWorldCellsActivated { get; private set; }
        internal bool PreResetWorldNeedsToBeDestroyed { get; private set; }
        internal bool DoStartingCellsNeedToBeActivated { get { return startingCellUsers != null && startingCellUsers.Count > 0; } }
        internal bool UsersExists { get { return worldCells.Count > 0; } }
        internal Cell EndlessGridCellShift { get; set; }
        internal Cell ZeroBasedOriginCell { get; private set; }  // Available For Dev
        internal int ZeroBasedOriginCellRow { get { return ZeroBasedOriginCell.row; } }
        internal int ZeroBasedOriginCellColumn { get { return ZeroBasedOriginCell.column; } }
        internal int ZeroBasedOriginCellLayer { get { return ZeroBasedOriginCell.layer; } }
        internal Cell OneBasedOriginCell { get; private set; }  // Available For Dev
        internal int OneBasedOriginCellRow { get { return OneBasedOriginCell.row; } }
        internal int OneBasedOriginCellColumn { get { return OneBasedOriginCell.column; } }
        internal int OneBasedOriginCellLayer { get { return OneBasedOriginCell.layer; } }
        internal InBoundsChecker InBoundsChecker { get; private set; }
        internal Dictionary<Cell, WorldCell>.ValueCollection WorldCells { get { return worldCells.Values; } }
        internal WorldGridBase WorldGrid { get { return gridLayerState.worldGrid; } }

        #endregion

        // Lists
        private List<ICellListener> preActivationOnCellsAdded = new List<ICellListener>();
        private List<ICellListener> postActivationOnCellsAded = new List<ICellListener>();
        private List<ICellListener> preDeactivationOnCellsRemoved = new List<ICellListener>();
        private List<ICellListener> postDeactivationOnCellsRemoved = new List<ICellListener>();

        // LOD Lists
        private List<ICellListener> LOD_preActivationOnCellsAdded = new List<ICellListener>();
        private List<ICellListener> LOD_postActivationOnCellsAded = new List<ICellListener>();
        private List<ICellListener> LOD_preDeactivationOnCellsRemoved = new List<ICellListener>();
        private List<ICellListener> LOD_postDeactivationOnCellsRemoved = new List<ICellListener>();

        // =========
        // Functions
        // =========

        // Initializers
        #region Functions
        internal Func<Cell, Cell> FindWhichCellFromBaseLayerCellFromThisLayerIsIn;
        private Func<int, int> FindRowFromBaseLayerThatRowFromThisLayerIsIn;
        private Func<int, int> FindColumnFromBaseLayerThatColumnFromThisLayerIsIn;
        private Func<int, int> FindLayerFromBaseLayerThatLayerFromThisLayerIsIn;
        private Func<int, int> FindRowFromThisLayerThatLinesUpWithRowFromBaseLayer;
        private Func<int, int> FindColumnFromThisLayerThatLinesUpWithColumnFromBaseLayer;
        private Func<int, int> FindLayerFromThisLayerThatLinesUpWithLayerFromBaseLayer;
        internal Func<Cell, Cell> FindCellFromThisLayerThatLinesUpWithCellFromBaseLayer { get; private set; }
        private YieldInstruction yieldOrContinue = new YieldOrContinue();

        // Initialize
        public void Initialize(World world, int layerIndex, GridLayerState layerState, GridLayerPoolingOptions gridLayerPoolingOptions, GridValues<bool> areAxesEndless, GridLayer baseLayer, Cell baseLayerOriginCell_zeroBased, List<string> errorList) {

            this.world = world;
            this.layerIndex = layerIndex;
            gridLayerState = layerState;
            levelsOfDetail = layerState.worldGrid.gridLODDetails.Length;

            // Get LOD object getter functions, get starting get/set functionality settings for layer
            InitializeGetLODFunctions(errorList);
            if (errorList.Count > 0) return;

            // Create Functions That Apply GameObject Layers And Tags
            CreateGOSetFunctions();

            // Create object creators; new arrays, new objects or pool object
            CreateObjectCreators(gridLayerPoolingOptions);

            // Optionaly create terrain cell neighborer
            CreateTerrainCellNeighborerIfNecessary();

            // Create function call lists
            CreateCellListenerLists();

            // Ensure that World Grids are all either Two Dimensional or Three Dimensional
            // Also makes sure 2D grids are all On XZ Plane or all on XY Plane
            // Also makes sure that all unit lengths are the same
            EnsureCompatibilityWithBaseLayer(baseLayer);

            // Create functions that convert cell from base layer to this layer and vice versa
            CreateCellConversionFunctions(baseLayer);

            // converts origin cell from base grid layer to this grid layer
            ZeroBasedOriginCell = FindCellFromThisLayerThatLinesUpWithCellFromBaseLayer(baseLayerOriginCell_zeroBased);
            // The one-based origin is just the zero-based origin shifted by one on every axis.
            OneBasedOriginCell = ZeroBasedOriginCell + new Cell(1, 1, 1);

            // Register lods with sub controllers
            RegisterAllLODsWithSubController();

            // Create new list non readonly pairs for readonly lists and vice versa
            CreateLists();

            // Create starting cell user collection
            startingCellUsers = new Dictionary<Cell, int[]>();

            // Create cell comparer and bounds generator
            if (gridLayerState.worldGrid.worldType == WorldType.Three_Dimensional) {
                cellComparer = new ThreeDimensionalCellComparer();
                boundsGenerator = new BoundsGenerator3D();
                // Each axis is bounded by the grid's size unless that axis is endless.
                InBoundsChecker = new ThreeDimensionalInBoundsChecker(gridLayerState.worldGrid.layers, areAxesEndless.layerValue, gridLayerState.worldGrid.rows, areAxesEndless.rowValue, gridLayerState.worldGrid.columns, areAxesEndless.columnValue);
            }
            else {
                cellComparer = new TwoDimensionalCellComparer();
                if (gridLayerState.worldGrid.worldType == WorldType.Two_Dimensional_On_XY_Axes)
                    boundsGenerator = new BoundsGenerator2DXY();
                else
                    boundsGenerator = new BoundsGenerator2DXZ();
                InBoundsChecker = new TwoDimensionalInBoundsChecker(gridLayerState.worldGrid.rows, areAxesEndless.rowValue, gridLayerState.worldGrid.columns, areAxesEndless.columnValue);
            }
        }

        // InitializeGetLODFunctions
        private void InitializeGetLODFunctions(List<string> errorList) {

            // Find out what LODS (if any) on this layer are equal to an object type of terrain and to none
            CellObjectType lod0Type = gridLayerState.worldGrid.gridLODDetails[0].CellObjectType;

            bool atLeastOneLODIsNonNone = lod0Type != CellObjectType.None;
            bool allLODsAreNonNone = atLeastOneLODIsNonNone;

            bool atLeastOneLODIsTerrain = lod0Type == CellObjectType.Unity_Terrain;
            bool allLODsAreTerrain = atLeastOneLODIsTerrain;

            for (int lod = 1; lod < gridLayerState.worldGrid.gridLODDetails.Length; ++lod) {
                CellObjectType cellObjectType = gridLayerState.worldGrid.gridLODDetails[lod].CellObjectType;
                switch (cellObjectType) {
                    case CellObjectType.None:
                        allLODsAreTerrain = false;
                        allLODsAreNonNone = false;
                        break;
                    case CellObjectType.Unity_Terrain:
                        atLeastOneLODIsTerrain = true;
                        atLeastOneLODIsNonNone = true;
                        break;
                    default:
                        atLeastOneLODIsNonNone = true;
                        allLODsAreTerrain = false;
                        break;
                }
            }

            // When every LOD uses None, nothing uses game objects. GetSubControllerForLOD and the
            // layer and tag functions are then never built, so callers must check
            // DoesLODUseGameObjects before using them.
            if (!atLeastOneLODIsNonNone) {
                DoesLODUseGameObjects = (lod) => false;
                AutoActivateLODGameObjects = (lod) => false;
                SetTerrainNeighborsForLOD = (lod) => false;
            }

            // we have at least one LOD on this layer that uses something other than none, now we have to check other things
            else {
                BuildGetSubControllerForLODFunction(allLODsAreNonNone, errorList);
                // Stop building on the first sub controller error. The remaining functions would
                // need a valid sub controller for every game object LOD.
                if (errorList.Count > 0) return;

                BuildActivationFunctions(allLODsAreNonNone);

                BuildGOLayerFunctions();

                BuildGOTagFunctions();

                if (!atLeastOneLODIsTerrain)
                    SetTerrainNeighborsForLOD = (lod) => false;
                else
                    BuildTerrainFunctions(allLODsAreTerrain);
            }

            // The pool function is built even when all LODs are None, as long as no errors were
            // recorded.
            if (errorList.Count == 0)
                BuildGetPoolFunction(atLeastOneLODIsTerrain, allLODsAreTerrain);
        }

        // BuildGetSubControllerForLODFunction (called from within InitializeGetLODFunctions)
        private void BuildGetSubControllerForLODFunction(bool allLODsUseGameObjects, List<string> errorList) {

            // get lod overrides
            LODOverride[] lodOverrides = gridLayerState.lodOverrides;

            // if all lods use game objects we can use a function that doesn't need to check to see if that edge case is true
            if (allLODsUseGameObjects) {
                DoesLODUseGameObjects = (lod) => true;
            }
            // gathers info about what lods even need primary subcontroller functionality and what, if any, sub controller they're using
            else {

                bool[] perLODUseSubController = new bool[levelsOfDetail];

                for (int lod = 0; lod < gridLayerState.worldGrid.gridLODDetails.Length; ++lod)
                    perLODUseSubController[lod] = gridLayerState.worldGrid.gridLODDetails[lod].CellObjectType != CellObjectType.None;

                DoesLODUseGameObjects = (lod) => perLODUseSubController[lod];
            }

            // so, at this point we know:
            //
            // 1) which LODs for this layer use game objects
            // 2) whether all the LODs for this layer use game objects (lets not go deaf here)
            //
            // now we need to see whether we have one sub controller that manages this entire layer, or multiple sub controllers for the
            // segment of the layer this world is concerned about (depends on level of detail of world)
            //
            // this requires looking for LOD overrides as well as a potential layer level sub controller to get this info
            PrimaryCellObjectSubController unifiedSubController = null;

            // A layer-level sub controller takes priority over the world's sub controller. An LOD
            // override takes priority over both.
            PrimaryCellObjectSubController defaultSubController = gridLayerState.primaryCellObjectSubController != null ? gridLayerState.primaryCellObjectSubController : world.primaryCellObjectSubController;

            bool usingUnifiedSubController = true;

            PrimaryCellObjectSubController[] perLODSubControllers = null;

            for (int lod = 0; lod < levelsOfDetail; ++lod) {

                if (DoesLODUseGameObjects(lod)) {

                    LODOverride lodOverride = GetLODOverride(lod + 1, lodOverrides);

                    // if the current lod does not have an override, and the layer is not using a default layer level sub controller,
                    if (defaultSubController == null && (lodOverride == null || lodOverride.primaryCellObjectSubController == null)) {
                        errorList.Add("LOD " + (lod + 1) + " on Grid Layer " + (layerIndex + 1) + " is set to use game objects, which requires it to make use of a Primary Cell Object Sub Controller. Unfortunately, a sub controller does not exist for this LOD. Provide a default sub controller to the world, an override sub controller to the grid layer, or an LOD specific sub controller by adding an LOD override for the LOD and assigning a sub controller to it. Alternatively, set the LOD Cell Object Type to None on your World Grid if you don't need to use game objects (either terrain or non terrain) for that LOD.");

                        // we still need to check the rest to display all messages, but we know we're going to have at least one error message since default sub controller is null
                        usingUnifiedSubController = false;
                    }
                    else {

                        // jump out as soon as it fails since the game is finna fail anyway at this point
                        if (errorList.Count > 0) continue;

                        PrimaryCellObjectSubController subController = lodOverride != null && lodOverride.primaryCellObjectSubController != null ? lodOverride.primaryCellObjectSubController : defaultSubController;

                        if (usingUnifiedSubController) {

                            // first time we're finding a game object lod, set the unified sub controller to it
                            if (unifiedSubController == null) {
                                unifiedSubController = subController;
                            }
                            // if the lod we're evaluating is using a different sub controller than the default, then we can't use
                            // a unified sub controller and we have to do some extra pooping
                            else if (unifiedSubController != subController) {

                                usingUnifiedSubController = false;
                                perLODSubControllers = new PrimaryCellObjectSubController[levelsOfDetail];

                                // set the first lods that we already evaluated to the now known default primary sub controller
                                for (int i = 0; i < lod; ++i) {
                                    if (DoesLODUseGameObjects(i))
                                        perLODSubControllers[i] = unifiedSubController;
                                }

                                // set the lod that we just found the new non default primary sub controller for
                                perLODSubControllers[lod] = subController;
                            }
                        }

                        // if we know for a fact we're not going to be using a unified primary cell object sub controller,
                        // rather than constantly checking to see if we're using a unified subcontroller, we just set it at this
                        // point so that we don't have to worry about it down the road. Used mainly for error checking at this point
                        else {
                            perLODSubControllers[lod] = subController;
                        }

                    }
                }
            }

            if (usingUnifiedSubController)
                GetSubControllerForLOD = (lod) => unifiedSubController;

            else
                GetSubControllerForLOD = (lod) => perLODSubControllers[lod];
        }

        // BuildActivationFuctions (called from within InitializeGetLODFunctions)
        private void BuildActivationFunctions(bool allLODsUseGameObjects) {

            LODOverride[] lodOverrides = gridLayerState.lodOverrides;

            bool defaultAutoActivate;
            int defaultMaxActivatesPerFrame;

            if (gridLayerState.overrideWorldActivationSettings) {
                defaultAutoActivate = gridLayerState.autoActivateChunksWhenAddingCells;
                defaultMaxActivatesPerFrame = gridLayerState.maxChunkActivationsPerFrame;
            }
            else {
                defaultAutoActivate = world.autoActivateChunksWhenAddingCells;
                defaultMaxActivatesPerFrame = world.maxChunkActivationsPerFrame;
            }

            bool[] perLODAutoActivate = null;
            bool hasSetUnifiedAutActivate = false;
            bool usingUnifiedAutoActivate = true;
            bool unifiedAutoActivate = false;

            int[] perLODMaxChunks = null;
            bool hasSetUnifiedMaxChunks = false;
            bool usingUnifiedMaxChunks = true;
            int unifiedMaxChunks = 0;

            if (allLODsUseGameObjects) {

                for (int lod = 0; lod < levelsOfDetail; ++lod) {

                    LODOverride lodOverride = GetLODOverride(lod + 1, lodOverrides);

                    // An override only counts when its overrideActivationSettings flag is set.
                    // Otherwise the default applies even when an override exists.
                    bool lodAutoActivate = lodOverride != null ? (lodOverride.overrideActivationSettings ? lodOverride.autoActivateChunksWhenAddingCells : defaultAutoActivate) : defaultAutoActivate;

                    if (usingUnifiedAutoActivate) {

                        if (!hasSetUnifiedAutActivate) {
                            unifiedAutoActivate = lodAutoActivate;
                            hasSetUnifiedAutActivate = true;
                        }
                        else if (unifiedAutoActivate != lodAutoActivate) {
                            usingUnifiedAutoActivate = false;
                            perLODAutoActivate = new bool[levelsOfDetail];

                            // set the first lods that we already evaluated to the now known default primary sub controller
                            for (int i = 0; i < lod; ++i)
                                perLODAutoActivate[i] = unifiedAutoActivate;

                            // set the lod that we just found the new non default primary sub controller for
                            perLODAutoActivate[lod] = lodAutoActivate;
                        }
                    }
                    else
                        perLODAutoActivate[lod] = lodAutoActivate;

                    // The max-per-frame value is only collected for LODs that auto activate. Other
                    // LODs keep 0 in the per-LOD array.
                    if (lodAutoActivate) {
                        int maxChunkActivates = lodOverride != null ? (lodOverride.overrideActivationSettings ? lodOverride.maxChunkActivationsPerFrame : defaultMaxActivatesPerFrame) : defaultMaxActivatesPerFrame;

                        if (usingUnifiedMaxChunks) {

                            if (!hasSetUnifiedMaxChunks) {
                                unifiedMaxChunks = maxChunkActivates;
                                hasSetUnifiedMaxChunks = true;
                            }
                            else if (unifiedMaxChunks != maxChunkActivates) {
                                usingUnifiedMaxChunks = false;
                                perLODMaxChunks = new int[levelsOfDetail];

                                // set the first lods that we already evaluated to the now known default primary sub controller
                                for (int i = 0; i < lod; ++i)
                                    perLODMaxChunks[i] = unifiedMaxChunks;

                                // set the lod that we just found the new non default primary sub controller for
                                perLODMaxChunks[lod] = maxChunkActivates;
                            }
                        }
                        else perLODMaxChunks[lod] = maxChunkActivates;
                    }
                }
            }
            else {
                perLODAutoActivate = new bool[levelsOfDetail];
                usingUnifiedAutoActivate = false;
                for (int lod = 0; lod < levelsOfDetail; ++lod) {
                    if (DoesLODUseGameObjects(lod)) {

                        LODOverride lodOverride = GetLODOverride(lod + 1, lodOverrides);

                        bool lodAutoActivate = lodOverride != null ? (lodOverride.overrideActivationSettings ? lodOverride.autoActivateChunksWhenAddingCells : defaultAutoActivate) : defaultAutoActivate;

                        perLODAutoActivate[lod] = lodAutoActivate;

                        if (lodAutoActivate) {
                            int maxChunkActivates = lodOverride != null ? (lodOverride.overrideActivationSettings ? lodOverride.maxChunkActivationsPerFrame : defaultMaxActivatesPerFrame) : defaultMaxActivatesPerFrame;

                            if (usingUnifiedMaxChunks) {

                                if (!hasSetUnifiedMaxChunks) {
                                    unifiedMaxChunks = maxChunkActivates;
                                    hasSetUnifiedMaxChunks = true;
                                }
                                else if (unifiedMaxChunks != maxChunkActivates) {
                                    usingUnifiedMaxChunks = false;
                                    perLODMaxChunks = new int[levelsOfDetail];

                                    // set the first lods that we already evaluated to the now known default primary sub controller
                                    for (int i = 0; i < lod; ++i)
                                        perLODMaxChunks[i] = unifiedMaxChunks;

                                    // set the lod that we just found the new non default primary sub controller for
                                    perLODMaxChunks[lod] = maxChunkActivates;
                                }
                            }
                            else perLODMaxChunks[lod] = maxChunkActivates;
                        }
                    }
                    else perLODAutoActivate[lod] = false;
                }
            }

            if (usingUnifiedAutoActivate)
                AutoActivateLODGameObjects = (lod) => unifiedAutoActivate;
            else
                AutoActivateLODGameObjects = (lod) => perLODAutoActivate[lod];

            if (usingUnifiedMaxChunks)
                GetMaxChunksToActivateInSingleFrameForLOD = (lod) => unifiedMaxChunks;
            else
                GetMaxChunksToActivateInSingleFrameForLOD = (lod) => perLODMaxChunks[lod];
        }

        // BuildGOLayerFunctions (called from within InitializeGetLODFunctions)
        private void BuildGOLayerFunctions() {

            LODOverride[] lodOverrides = gridLayerState.lodOverrides;

            bool defaultSetGOLayer;
            bool defaultSetChildGOLayers;
            int defaultGOLayer;

            // A layer-level override always turns layer setting on. Otherwise the world flag
            // decides.
            if (gridLayerState.overrideGOLayer) {
                defaultSetGOLayer = true;
                defaultSetChildGOLayers = gridLayerState.setChildGOLayers;
                defaultGOLayer = gridLayerState.goLayer;
            }
            else {
                defaultSetGOLayer = world.setGameObjectLayer;
                defaultSetChildGOLayers = world.setChildGOLayers;
                defaultGOLayer = world.goLayer;
            }

            // get lod overrides
            bool[] perLODSetGOLayer = null;
            bool hasSetUnifiedSetGOLayer = false;
            bool usingUnifiedSetGOLayer = true;
            bool unifiedSetGOLayer = false;

            int[] perLODGOLayer = null;
            bool hasSetUnifiedGOLayer = false;
            bool usingUnifiedGOLayer = true;
            int unifiedGOLayer = 0;

            bool[] perLODSetChildGOLayers = null;
            bool hasSetUnifiedSetChildGOLayers = false;
            bool usingUnifiedSetChildGOLayers = true;
            bool unifiedSetChildGOLayers = false;

            for (int lod = 0; lod < levelsOfDetail; ++lod) {

                LODOverride lodOverride = GetLODOverride(lod + 1, lodOverrides);

                if (DoesLODUseGameObjects(lod)) {

                    // An LOD override with overrideGOLayer always turns layer setting on, whatever
                    // the default.
                    bool lodSetLayer = lodOverride != null ? (lodOverride.overrideGOLayer ? true : defaultSetGOLayer) : defaultSetGOLayer;

                    // determine whether we're going to be setting a single game object layer for all the lods or not
                    if (usingUnifiedSetGOLayer) {

                        if (!hasSetUnifiedSetGOLayer) {
                            unifiedSetGOLayer = lodSetLayer;
                            hasSetUnifiedSetGOLayer = true;
                        }
                        else if (unifiedSetGOLayer != lodSetLayer) {
                            usingUnifiedSetGOLayer = false;
                            perLODSetGOLayer = new bool[levelsOfDetail];

                            // set the first lods that we already evaluated to the now known default primary sub controller
                            for (int i = 0; i < lod; ++i)
                                perLODSetGOLayer[i] = unifiedSetGOLayer;

                            // set the lod that we just found the new non default primary sub controller for
                            perLODSetGOLayer[lod] = lodSetLayer;
                        }
                    }
                    else
                        perLODSetGOLayer[lod] = lodSetLayer;

                    // if this lod is setting a go layer, see whether or not we know for certain that we're using a unified go layer
                    if (lodSetLayer) {
                        int lodLayer = lodOverride != null ? (lodOverride.overrideGOLayer ? lodOverride.goLayer : defaultGOLayer) : defaultGOLayer;

                        if (usingUnifiedGOLayer) {

                            if (!hasSetUnifiedGOLayer) {
                                unifiedGOLayer = lodLayer;
                                hasSetUnifiedGOLayer = true;
                            }
                            else if (unifiedGOLayer != lodLayer) {
                                usingUnifiedGOLayer = false;
                                perLODGOLayer = new int[levelsOfDetail];

                                // set the first lods that we already evaluated to the now known default primary sub controller
                                for (int i = 0; i < lod; ++i)
                                    perLODGOLayer[i] = unifiedGOLayer;

                                // set the lod that we just found the new non default primary sub controller for
                                perLODGOLayer[lod] = lodLayer;
                            }
                        }
                        else perLODGOLayer[lod] = lodLayer;

                        bool lodSetChildGOLayer = lodOverride != null ? (lodOverride.overrideGOLayer ? lodOverride.setChildGOLayers : defaultSetChildGOLayers) : defaultSetChildGOLayers;

                        if (usingUnifiedSetChildGOLayers) {

                            if (!hasSetUnifiedSetChildGOLayers) {
                                unifiedSetChildGOLayers = lodSetChildGOLayer;
                                hasSetUnifiedSetChildGOLayers = true;
                            }
                            else if (unifiedSetChildGOLayers != lodSetChildGOLayer) {
                                usingUnifiedSetChildGOLayers = false;
                                perLODSetChildGOLayers = new bool[levelsOfDetail];

                                // set the first lods that we already evaluated to the now known default primary sub controller
                                for (int i = 0; i < lod; ++i)
                                    perLODSetChildGOLayers[i] = unifiedSetChildGOLayers;

                                // set the lod that we just found the new non default primary sub controller for
                                perLODSetChildGOLayers[lod] = lodSetChildGOLayer;
                            }
                        }
                        else
                            perLODSetChildGOLayers[lod] = lodSetChildGOLayer;

                    }
                }
            }

            if (usingUnifiedSetGOLayer)
                SetGOLayerForLOD = (lod) => unifiedSetGOLayer;
            else
                SetGOLayerForLOD = (lod) => perLODSetGOLayer[lod];

            if (usingUnifiedGOLayer)
                GetGOLayerForLOD = (lod) => unifiedGOLayer;
            else
                GetGOLayerForLOD = (lod) => perLODGOLayer[lod];

            if (usingUnifiedSetChildGOLayers)
                SetChildGOLayersForLOD = (lod) => unifiedSetChildGOLayers;
            else
                SetChildGOLayersForLOD = (lod) => perLODSetChildGOLayers[lod];
        }

        // BuildGOTagFunctions (called from within InitializeGetLODFunctions)
        private void BuildGOTagFunctions() {

            LODOverride[] lodOverrides = gridLayerState.lodOverrides;

            bool defaultSetGOTag;
            bool defaultSetChildGOTags;
            string defaultGOTag;

            // A layer-level tag override always turns tag setting on. Otherwise the world flag
            // decides.
            if (gridLayerState.overrideGOTag) {
                defaultSetGOTag = true;
                defaultSetChildGOTags = gridLayerState.setChildGOTags;
                defaultGOTag = gridLayerState.goTag;
            }
            else {
                defaultSetGOTag = world.setGameObjectTag;
                defaultSetChildGOTags = world.setChildGOTags;
                defaultGOTag = world.goTag;
            }

            // get lod overrides
            bool[] perLODSetGOTag = null;
            bool hasSetUnifiedSetGOTag = false;
            bool usingUnifiedSetGOTag = true;
            bool unifiedSetGOTag = false;

            string[] perLODGOTag = null;
            bool hasSetUnifiedGOTag = false;
            bool usingUnifiedGOTag = true;
            string unifiedGOTag = null;

            bool[] perLODSetChildGOTags = null;
            bool hasSetUnifiedSetChildGOTags = false;
            bool usingUnifiedSetChildGOTags = true;
            bool unifiedSetChildGOTags = false;

            for (int lod = 0; lod < levelsOfDetail; ++lod) {

                LODOverride lodOverride = GetLODOverride(lod + 1, lodOverrides);

                if (DoesLODUseGameObjects(lod)) {

                    bool lodSetTag = lodOverride != null ? (lodOverride.overrideGOTag ? true : defaultSetGOTag) : defaultSetGOTag;

                    // determine whether we're going to be setting a single game object layer for all the lods or not
                    if (usingUnifiedSetGOTag) {

                        if (!hasSetUnifiedSetGOTag) {
                            unifiedSetGOTag = lodSetTag;
                            hasSetUnifiedSetGOTag = true;
                        }
                        else if (unifiedSetGOTag != lodSetTag) {
                            usingUnifiedSetGOTag = false;
                            perLODSetGOTag = new bool[levelsOfDetail];

                            // set the first lods that we already evaluated to the now known default primary sub controller
                            for (int i = 0; i < lod; ++i)
                                perLODSetGOTag[i] = unifiedSetGOTag;

                            // set the lod that we just found the new non default primary sub controller for
                            perLODSetGOTag[lod] = lodSetTag;
                        }
                    }
                    else perLODSetGOTag[lod] = lodSetTag;

                    // if this lod is setting a go layer, see whether or not we know for certain that we're using a unified go layer
                    if (lodSetTag) {
                        string lodTag = lodOverride != null ? (lodOverride.overrideGOTag ? lodOverride.goTag : defaultGOTag) : defaultGOTag;

                        if (usingUnifiedGOTag) {

                            if (!hasSetUnifiedGOTag) {
                                unifiedGOTag = lodTag;
                                hasSetUnifiedGOTag = true;
                            }
                            else if (unifiedGOTag.CompareTo(lodTag) != 0) {
                                usingUnifiedGOTag = false;
                                perLODGOTag = new string[levelsOfDetail];

                                // set the first lods that we already evaluated to the now known default primary sub controller
                                for (int i = 0; i < lod; ++i)
                                    perLODGOTag[i] = unifiedGOTag;

                                // set the lod that we just found the new non default primary sub controller for
                                perLODGOTag[lod] = lodTag;
                            }
                        }
                        else
                            perLODGOTag[lod] = lodTag;

                        bool lodSetChildGOTag = lodOverride != null ? (lodOverride.overrideGOTag ? lodOverride.setChildGOTags : defaultSetChildGOTags) : defaultSetChildGOTags;

                        if (usingUnifiedSetChildGOTags) {

                            if (!hasSetUnifiedSetChildGOTags) {
                                unifiedSetChildGOTags = lodSetChildGOTag;
                                hasSetUnifiedSetChildGOTags = true;
                            }
                            else if (unifiedSetChildGOTags != lodSetChildGOTag) {
                                usingUnifiedSetChildGOTags = false;
                                perLODSetChildGOTags = new bool[levelsOfDetail];

                                // set the first lods that we already evaluated to the now known default primary sub controller
                                for (int i = 0; i < lod; ++i)
                                    perLODSetChildGOTags[i] = unifiedSetChildGOTags;

                                // set the lod that we just found the new non default primary sub controller for
                                perLODSetChildGOTags[lod] = lodSetChildGOTag;
                            }
                        }
                        else
                            perLODSetChildGOTags[lod] = lodSetChildGOTag;
                    }
                }
            }

            if (usingUnifiedSetGOTag)
                SetGOTagForLOD = (lod) => unifiedSetGOTag;
            else
                SetGOTagForLOD = (lod) => perLODSetGOTag[lod];

            if (usingUnifiedGOTag)
                GetGOTagForLOD = (lod) => unifiedGOTag;
            else
                GetGOTagForLOD = (lod) => perLODGOTag[lod];

            if (usingUnifiedSetChildGOTags)
                SetChildGOTagsForLOD = (lod) => unifiedSetChildGOTags;
            else
                SetChildGOTagsForLOD = (lod) => perLODSetChildGOTags[lod];
        }

        // BuildTerrainFunctions (called from within InitializeGetLODFunctions)
        private void BuildTerrainFunctions(bool allLODsUseTerrain) {

            LODOverride[] lodOverrides = gridLayerState.lodOverrides;

            // get lod overrides
            bool defaultSetTerrain;
            int defaultGroupingID;

            if (gridLayerState.overrideTerrainSettings) {
                defaultSetTerrain = gridLayerState.setTerrainNeighbors;
                defaultGroupingID = gridLayerState.terrainGroupingID;
            }
            else {
                defaultSetTerrain = world.setTerrainNeighbors;
                defaultGroupingID = world.terrainGroupingID;
            }

            bool[] perLODSetTerrain = null;
            bool hasSetUnifiedSetTerrain = false;
            bool usingUnifiedSetTerrain = true;
            bool unifiedSetTerrain = false;

            int[] perLODGroupingIDs = null;
            bool hasSetUnifiedGroupingID = false;
            bool usingUnifiedGroupingID = true;
            int unifiedGroupingID = 0;

            // When every LOD is terrain, every LOD takes part in neighbour setting, so the
            // mixed-case check is skipped.
            if (allLODsUseTerrain) {

                for (int lod = 0; lod < levelsOfDetail; ++lod) {

                    LODOverride lodOverride = GetLODOverride(lod + 1, lodOverrides);

                    bool lodSetTerrain = lodOverride != null ? (lodOverride.overrideTerrainSettings ? lodOverride.setTerrainNeighbors : defaultSetTerrain) : defaultSetTerrain;

                    if (usingUnifiedSetTerrain) {

                        if (!hasSetUnifiedSetTerrain) {
                            unifiedSetTerrain = lodSetTerrain;
                            hasSetUnifiedSetTerrain = true;
                        }
                        else if (unifiedSetTerrain != lodSetTerrain) {
                            usingUnifiedSetTerrain = false;
                            perLODSetTerrain = new bool[levelsOfDetail];

                            // set the first lods that we already evaluated to the now known default primary sub controller
                            for (int i = 0; i < lod; ++i)
                                perLODSetTerrain[i] = unifiedSetTerrain;

                            // set the lod that we just found the new non default primary sub controller for
                            perLODSetTerrain[lod] = lodSetTerrain;
                        }
                    }
                    else
                        perLODSetTerrain[lod] = lodSetTerrain;

                    if (lodSetTerrain) {
                        int lodGroupingID = lodOverride != null ? (lodOverride.overrideTerrainSettings ? lodOverride.terrainGroupingID : defaultGroupingID) : defaultGroupingID;

                        if (usingUnifiedGroupingID) {

                            if (!hasSetUnifiedGroupingID) {
                                unifiedGroupingID = lodGroupingID;
                                hasSetUnifiedGroupingID = true;
                            }
                            else if (unifiedGroupingID != lodGroupingID) {
                                usingUnifiedGroupingID = false;
                                perLODGroupingIDs = new int[levelsOfDetail];

                                // set the first lods that we already evaluated to the now known default primary sub controller
                                for (int i = 0; i < lod; ++i)
                                    perLODGroupingIDs[i] = unifiedGroupingID;

                                // set the lod that we just found the new non default primary sub controller for
                                perLODGroupingIDs[lod] = lodGroupingID;
                            }
                        }
                        else
                            perLODGroupingIDs[lod] = lodGroupingID;
                    }
                }
            }

            else {
                perLODSetTerrain = new bool[levelsOfDetail];
                usingUnifiedSetTerrain = false;
                for (int lod = 0; lod < levelsOfDetail; ++lod) {
                    // Only terrain LODs can set neighbours. All other LODs are forced to false.
                    if (gridLayerState.worldGrid.gridLODDetails[lod].CellObjectType == CellObjectType.Unity_Terrain) {

                        LODOverride lodOverride = GetLODOverride(lod + 1, lodOverrides);

                        bool lodSetTerrain = lodOverride != null ? (lodOverride.overrideTerrainSettings ? lodOverride.setTerrainNeighbors : defaultSetTerrain) : defaultSetTerrain;

                        perLODSetTerrain[lod] = lodSetTerrain;

                        if (lodSetTerrain) {
                            int lodGroupingID = lodOverride != null ? (lodOverride.overrideTerrainSettings ? lodOverride.terrainGroupingID : defaultGroupingID) : defaultGroupingID;

                            if (usingUnifiedGroupingID) {

                                if (!hasSetUnifiedGroupingID) {
                                    unifiedGroupingID = lodGroupingID;
                                    hasSetUnifiedGroupingID = true;
                                }
                                else if (unifiedGroupingID != lodGroupingID) {
                                    usingUnifiedGroupingID = false;
                                    perLODGroupingIDs = new int[levelsOfDetail];

                                    // set the first lods that we already evaluated to the now known default primary sub controller
                                    for (int i = 0; i < lod; ++i)
                                        perLODGroupingIDs[i] = unifiedGroupingID;

                                    // set the lod that we just found the new non default primary sub controller for
                                    perLODGroupingIDs[lod] = lodGroupingID;
                                }
                            }
                            else
                                perLODGroupingIDs[lod] = lodGroupingID;
                        }
                    }
                    else perLODSetTerrain[lod] = false;
                }
            }

            if (usingUnifiedSetTerrain)
                SetTerrainNeighborsForLOD = (lod) => unifiedSetTerrain;
            else
                SetTerrainNeighborsForLOD = (lod) => perLODSetTerrain[lod];

            if (usingUnifiedGroupingID)
                GetTerrainGroupingIDForLOD = (lod) => unifiedGroupingID;
            else
                GetTerrainGroupingIDForLOD = (lod) => perLODGroupingIDs[lod];
        }

        // BuildGetPoolFunction (called from within InitializeGetLODFunctions)
        private void BuildGetPoolFunction(bool lodsUseTerrain, bool allLODsUseTerrain) {

            // if all lods use a terrain, there is no reason to look at every lod
            if (allLODsUseTerrain) {

                // attempt to initialize a world cell terrain pool for this world
                if (World.worldCellTerrainPool == null)
                    World.worldCellTerrainPool = new SelfCreatingPool<WorldCell>(() => new WorldCellWithTerrain());

                // return this pool for each lod
                GetPoolForLOD = (lod) => World.worldCellTerrainPool;
            }
            // there is no reason to look at every lod here either . . . None == not terrain in the case of pooling
            else if (!lodsUseTerrain) {

                // attempt to initialize a standard world cell pool for this world
                if (World.worldCellBasePool == null)
                    World.worldCellBasePool = new SelfCreatingPool<WorldCell>(() => new WorldCell());

                // return this pool for each lod
                GetPoolForLOD = (lod) => World.worldCellBasePool;
            }
            // shit, we must have mixed lods on
            else {

                // get both a base world cell pool and a terrain world cell pool
                if (World.worldCellBasePool == null)
                    World.worldCellBasePool = new SelfCreatingPool<WorldCell>(() => new WorldCell());

                if (World.worldCellTerrainPool == null)
                    World.worldCellTerrainPool = new SelfCreatingPool<WorldCell>(() => new WorldCellWithTerrain());

                // go through each lod and create an equal size array
                SelfCreatingPool<WorldCell>[] perLODPools = new SelfCreatingPool<WorldCell>[levelsOfDetail];
                // Terrain LODs draw their cells from the terrain pool and all other LODs draw from
                // the base pool, so each cell returns to the pool of its kind.
                for (int i = 0; i < perLODPools.Length; ++i)
                    perLODPools[i] = (gridLayerState.worldGrid.gridLODDetails[i].CellObjectType == CellObjectType.Unity_Terrain) ? World.worldCellTerrainPool : World.worldCellBasePool;

                // return proper pools for each lod
                GetPoolForLOD = (lod) => perLODPools[lod];
            }
        }

        // GetLODOverride (called from within all GetLOD build functions
        private LODOverride GetLODOverride(int lod_one_based, LODOverride[] lodOverrides) {

            for (int i = 0; i < lodOverrides.Length; i++) {
                if (lodOverrides[i].lod == lod_one_based)
                    return lodOverrides[i];
            }

            return null;
        }

        // CreateGOSetFunctions
        private void CreateGOSetFunctions() {
            // The setters read goLayerToSet and goTagToSet when they run, not when they are
            // created. SetGOSetActions must assign those fields before each use.
            SetGOLayer = (go) => go.layer = goLayerToSet;

            SetGOTag = (go) => go.tag = goTagToSet;

            SetGOLayerAndTag = (go) => { go.tag = goTagToSet; go.layer = goLayerToSet; };
        }

        // CreateObjectCreators
        private void CreateObjectCreators(GridLayerPoolingOptions gridLayerPoolingOptions) {

            // if any of the lods require object pooling, than the object user lists need to be pooled
            usersPerLODCreator = new FixedArrayLengthCreator<int>(levelsOfDetail, gridLayerPoolingOptions.poolCellUserArrays, 0);

            // does user want to pool strucs used to transfer cell changes in player position between levels of detail?
            if (gridLayerPoolingOptions.poolLODTransitionObjects) {
                // These creators are static, so every grid layer shares one pool or non-pool
                // instance.
                if (LODTransitionPool == null)
                    LODTransitionPool = new Pool<LODTransition>();

                lodTransitionCreator = LODTransitionPool;
            }
            else {
                if (LODTransitionNonPool == null)
                    LODTransitionNonPool = new NonPool<LODTransition>();

                lodTransitionCreator = LODTransitionNonPool;
            }

            // does user want to pool chunk arrays?
            if (gridLayerPoolingOptions.poolChunkArrays) {
                if (ChunkPool == null)
                    ChunkPool = new VariableArrayLengthCreator<GameObject>(true);

                chunkCreator = ChunkPool;
            }
            else {
                if (ChunkNonPool == null)
                    ChunkNonPool = new VariableArrayLengthCreator<GameObject>(false);

                chunkCreator = ChunkNonPool;
            }
        }

        // CreateTerrainCellNeighborerIfNecessary
        private void CreateTerrainCellNeighborerIfNecessary() {
            for (int i = 0; i < levelsOfDetail; i++) {
                // One neighborer serves the whole layer if any LOD sets terrain neighbours.
                if (SetTerrainNeighborsForLOD(i)) {
                    terrainCellNeighborer = new TerrainCellNeighborer();
                    break;
                }
            }
        }

        // CreateCellListenerLists
        private void CreateCellListenerLists() {

            // first put terrain cell neighborer's call back functions into their appropriate places
            if (terrainCellNeighborer != null) {

                if (terrainCellNeighborer.IgnoreLODTransitions) {
                    if (terrainCellNeighborer.InvokeOnCellsAddedMethodBeforeCellsAreActivated)
                        preActivationOnCellsAdded.Add(terrainCellNeighborer);

                    if (terrainCellNeighborer.InvokeOnCellsRemovedMethodBeforeCellsAreDeactivated)
                        preDeactivationOnCellsRemoved.Add(terrainCellNeighborer);
                }
                else {
                    if (terrainCellNeighborer.InvokeOnCellsAddedMethodBeforeCellsAreActivated) {
                        preActivationOnCellsAdded.Add(terrainCellNeighborer);
                        LOD_preActivationOnCellsAdded.Add(terrainCellNeighborer);
                    }

                    if (terrainCellNeighborer.InvokeOnCellsRemovedMethodBeforeCellsAreDeactivated) {
                        preDeactivationOnCellsRemoved.Add(terrainCellNeighborer);
                        LOD_preDeactivationOnCellsRemoved.Add(terrainCellNeighborer);
                    }
                }
            }

            // now put the cell listener's call backs appropriately
            if (gridLayerState.cellListeners != null) {
                foreach (CellListener cl in gridLayerState.cellListeners) {

                    // Null entries in the listener list are skipped.
                    if (cl == null) continue;

                    // Listeners that ignore LOD transitions get only the plain add and remove
                    // lists. They are not called during transitions.
                    if (cl.IgnoreLODTransitions) {
                        if (cl.InvokeOnCellsAddedMethodBeforeCellsAreActivated)
                            preActivationOnCellsAdded.Add(cl);

                        if (cl.InvokeOnCellsAddedMethodAfterCellsAreActivated)
                            postActivationOnCellsAded.Add(cl);

                        if (cl.InvokeOnCellsRemovedMethodBeforeCellsAreDeactivated)
                            preDeactivationOnCellsRemoved.Add(cl);

                        if (cl.InvokeOnCellsRemovedMethodAfterCellsAreDeactivated)
                            postDeactivationOnCellsRemoved.Add(cl);
                    }
                    else {
                        if (cl.InvokeOnCellsAddedMethodBeforeCellsAreActivated) {
                            preActivationOnCellsAdded.Add(cl);
                            LOD_preActivationOnCellsAdded.Add(cl);
                        }

                        if (cl.InvokeOnCellsAddedMethodAfterCellsAreActivated) {
                            postActivationOnCellsAded.Add(cl);
                            LOD_postActivationOnCellsAded.Add(cl);
                        }

                        if (cl.InvokeOnCellsRemovedMethodBeforeCellsAreDeactivated) {
                            preDeactivationOnCellsRemoved.Add(cl);
                            LOD_preDeactivationOnCellsRemoved.Add(cl);
                        }

                        if (cl.InvokeOnCellsRemovedMethodAfterCellsAreDeactivated) {
                            postDeactivationOnCellsRemoved.Add(cl);
                            LOD_postDeactivationOnCellsRemoved.Add(cl);
                        }
                    }
                }
            }

            // and lastly, put the terrain cell neighborer's call backs appropriately
            if (terrainCellNeighborer != null) {

                if (terrainCellNeighborer.IgnoreLODTransitions) {
                    if (terrainCellNeighborer.InvokeOnCellsAddedMethodAfterCellsAreActivated)
                        postActivationOnCellsAded.Add(terrainCellNeighborer);

                    if (terrainCellNeighborer.InvokeOnCellsRemovedMethodAfterCellsAreDeactivated)
                        postDeactivationOnCellsRemoved.Add(terrainCellNeighborer);
                }
                else {
                    if (terrainCellNeighborer.InvokeOnCellsAddedMethodAfterCellsAreActivated) {
                        postActivationOnCellsAded.Add(terrainCellNeighborer);
                        LOD_postActivationOnCellsAded.Add(terrainCellNeighborer);
                    }

                    if (terrainCellNeighborer.InvokeOnCellsRemovedMethodAfterCellsAreDeactivated) {
                        postDeactivationOnCellsRemoved.Add(terrainCellNeighborer);
                        LOD_postDeactivationOnCellsRemoved.Add(terrainCellNeighborer);
                    }
                }
            }
        }

        // EnsureCompatibilityWithBaseLayer
        private void EnsureCompatibilityWithBaseLayer(GridLayer baseLayer) {
            // The base layer itself has nothing to compare against.
            if (baseLayer == null) return; // if we don't have a base layer we're done

            EnsureWorldGridTypeIsCompatible(baseLayer);

            EnsureDimensionsAreCompatible(baseLayer);
        }

        // EnsureWorldGridTypeIsCompatible
        private void EnsureWorldGridTypeIsCompatible(GridLayer baseLayer) {

            // if base layer is 3d make sure this layer is too
            if (baseLayer.gridLayerState.worldGrid.WorldType == WorldType.Three_Dimensional) {
                if (gridLayerState.worldGrid.WorldType != WorldType.Three_Dimensional)
                    throw new WorldGridMismatchException("The World Grid on Layer " + (layerIndex + 1) + " is not compatible with World Grid on the Base Layer (Layer 1). When using a 3D World Grid on the base layer, all other layers must also use a 3D World Grid.");
            }

            // if base layer is 2dxy make sure this layer is too
            else if (baseLayer.gridLayerState.worldGrid.WorldType == WorldType.Two_Dimensional_On_XY_Axes) {
                if (gridLayerState.worldGrid.WorldType != WorldType.Two_Dimensional_On_XY_Axes)
                    throw new WorldGridMismatchException("The World Grid on Layer " + (layerIndex + 1) + " is not compatible with World Grid on the Base Layer (Layer 1). When using a 2D XY World Grid on the base layer, all other layers must also use a 2D XY World Grid.");
            }

            // if base layer is 2dxz make sure this grid is either 3d or 2dxz (not on an xy plane)
            else if (gridLayerState.worldGrid.WorldType == WorldType.Two_Dimensional_On_XY_Axes) {
                throw new WorldGridMismatchException("The World Grid (" + gridLayerState.worldGrid.name + ") on Layer " + (layerIndex + 1) + " is not compatible with World Grid (" + baseLayer.gridLayerState.worldGrid.name + ") on the Base Layer (Layer 1). When using a 2D XZ World Grid on the base layer, all other layers must use either a 3D World Grid or 2D XZ World Grid (this layer is using a 2D XY World Grid).");
            }
        }

        // EnsureDimensionsAreCompatible
        private void EnsureDimensionsAreCompatible(GridLayer baseLayer) {

            // check to ensure both World Grids have equal width's, if not throw exception
            if (!Mathf.Approximately(gridLayerState.worldGrid.Width, baseLayer.gridLayerState.worldGrid.Width))
                throw new WorldGridMismatchException("The World Grid on Layer " + (layerIndex + 1) + " is not compatible with World Grid on the Base Layer (Layer 1). Their widths are not the same.");

            // check to ensure both World Grids have equal length's, if not throw exception
            if (!Mathf.Approximately(gridLayerState.worldGrid.Length, baseLayer.gridLayerState.worldGrid.Length))
                throw new WorldGridMismatchException("The World Grid on Layer " + (layerIndex + 1) + " is not compatible with World Grid on the Base Layer (Layer 1). Their lengths are not the same.");

            // check to ensure both World Grids have equal height's, if they are 3d
            if (baseLayer.gridLayerState.worldGrid.IsWorldGrid3D && gridLayerState.worldGrid.IsWorldGrid3D) {
                if (!Mathf.Approximately(gridLayerState.worldGrid.Height, baseLayer.gridLayerState.worldGrid.Height))
                    throw new WorldGridMismatchException("The World Grid on Layer " + (layerIndex + 1) + " is not compatible with World Grid on the Base Layer (Layer 1). Their heights are not the same.");
            }
        }

        // CreateCellConversionFunctions
        private void CreateCellConversionFunctions(GridLayer baseLayer) {

            // create functions for translating cell on base layer to cell on this layer and
            // functions for translating cell on this layer to cell on base layer (both are
            // identity functions if this layer is the base layer)
            if (baseLayer == null) {
                // With no base layer, this layer is the base, so both conversions are the
                // identity.
                FindCellFromThisLayerThatLinesUpWithCellFromBaseLayer = (cellFromBaseLayer) => cellFromBaseLayer;
                FindWhichCellFromBaseLayerCellFromThisLayerIsIn = (cellFromThisLayer) => cellFromThisLayer;
            }
            else {

                // ==========================
                // Evaluate and setup compression arrays for each dimension if necessary
                // ==========================

                if (baseLayer.gridLayerState.worldGrid.Rows == gridLayerState.worldGrid.Rows) {

                    FindRowFromThisLayerThatLinesUpWithRowFromBaseLayer = (rowFromBaseLayer) => rowFromBaseLayer;
                    FindRowFromBaseLayerThatRowFromThisLayerIsIn = (rowFromThisLayer) => rowFromThisLayer;

                }
                // base layer has one row
                else if (baseLayer.gridLayerState.worldGrid.Rows == 1) {

                    FindRowFromThisLayerThatLinesUpWithRowFromBaseLayer = (rowFromBaseLayer) => gridLayerState.worldGrid.Rows * rowFromBaseLayer;

                    FindRowFromBaseLayerThatRowFromThisLayerIsIn = (rowFromThisLayer) => {
                        // C# integer division truncates toward zero, so negative rows are moved
                        // up by one and get the extra minus one to floor instead. Example with 4
                        // rows per base row: row -1 gives 0/4 - 1 = -1 and row -4 gives -3/4 - 1
                        // = -1, the base row that holds them.
                        if (rowFromThisLayer < 0)
                            return ((rowFromThisLayer + 1) / gridLayerState.worldGrid.Rows) - 1;
                        else
                            return rowFromThisLayer / gridLayerState.worldGrid.Rows;
                    };
                }
                // base layer has more than one, but not all rows
                else {

                    int spacingIfUniform;

                    // if base layer has two columns then the displacement of second line will equal length of first row on the base layer, meaning start on the second row of this layer (index 1)
                    // if base layer has three columns, then the displacement of the first starting line on the third columns will be the lengths of rows on base layer 0 + 1, etc . . .

                    CreateOriginTranslationArray(indexesInBaseLayer: baseLayer.gridLayerState.worldGrid.Rows, indexesInThisLayer: gridLayerState.worldGrid.Rows, GetBaseLayerDimension: baseLayer.gridLayerState.worldGrid.GetLengthOfWorldGridRow_ZeroBased, GetThisLayerDimension: gridLayerState.worldGrid.GetLengthOfWorldGridRow_ZeroBased, indexName: "row", array: ref rowTranslationArray);

                    if (IsTranslationArrayUniformlySpaced(rowTranslationArray, gridLayerState.worldGrid.Rows, out spacingIfUniform)) {

                        rowTranslationArray = null;

                        // With uniform spacing, division replaces the array lookup. Example with
                        // spacing 2: sub row 5 maps to base row 2. Negative rows are floored as in
                        // the one-row case above: sub row -1 maps to base row -1.
                        FindRowFromBaseLayerThatRowFromThisLayerIsIn = (rowFromThisLayer) => rowFromThisLayer < 0 ? ((rowFromThisLayer + 1) / spacingIfUniform) - 1 : rowFromThisLayer / spacingIfUniform;
                        FindRowFromThisLayerThatLinesUpWithRowFromBaseLayer = (rowFromBaseLayer) => rowFromBaseLayer * spacingIfUniform;
                    }
                    else {
                        FindRowFromThisLayerThatLinesUpWithRowFromBaseLayer = (rowFromBaseLayer) => {
                            // The endless row is split into a row inside one grid copy plus a
                            // whole-grid offset. The array only covers one copy. Example: base
                            // Rows = 3 and endless row 7 gives intra row 1 and offset 2.
                            int intraBaseLayerRow = baseLayer.WorldGrid.ConvertEndlessGridRowToWorldGridRow_ZeroBased(rowFromBaseLayer); // cell row is now intra-cell row from baseLayer grid endless cells
                            int baseLayerOffset = (rowFromBaseLayer - intraBaseLayerRow) / baseLayer.WorldGrid.Rows; // offset to the base layer intra-cell row
                            int rowTranslation = rowTranslationArray[intraBaseLayerRow];
                            // Each grid copy on the base layer corresponds to one full copy of
                            // this layer's rows.
                            int rowTranslationExpanded = rowTranslation + (gridLayerState.worldGrid.Rows * baseLayerOffset);
                            return rowTranslationExpanded;
                        };

                        FindRowFromBaseLayerThatRowFromThisLayerIsIn = (rowFromThisLayer) => {
                            int intraGridRow = gridLayerState.worldGrid.ConvertEndlessGridRowToWorldGridRow_ZeroBased(rowFromThisLayer); // cell row is now intra-cell row from this grid endless cells
                            // This is the reverse direction: the row is reduced into one copy of
                            // this grid, looked up, then pushed back out by whole base-grid
                            // copies.
                            int gridOffset = (rowFromThisLayer - intraGridRow) / gridLayerState.worldGrid.Rows; // offset to the base layer intra-cell row
                            int rowTranslationToBaseGridLayer = FindCompressedIndex(0, rowTranslationArray.Length - 1, rowTranslationArray, intraGridRow);
                            int rowTranslationToBaseGridLayerExtended = rowTranslationToBaseGridLayer + (baseLayer.gridLayerState.worldGrid.Rows * gridOffset);
                            return rowTranslationToBaseGridLayerExtended;
                        };
                    }
                }

                if (baseLayer.gridLayerState.worldGrid.Columns == gridLayerState.worldGrid.Columns) {

                    FindColumnFromThisLayerThatLinesUpWithColumnFromBaseLayer = (columnFromBaseLayer) => columnFromBaseLayer;
                    FindColumnFromBaseLayerThatColumnFromThisLayerIsIn = (columnFromThisLayer) => columnFromThisLayer;

                }
                // base layer has one column
                else if (baseLayer.gridLayerState.worldGrid.Columns == 1) {

                    FindColumnFromThisLayerThatLinesUpWithColumnFromBaseLayer = (columnFromBaseLayer) => gridLayerState.worldGrid.Columns * columnFromBaseLayer;

                    FindColumnFromBaseLayerThatColumnFromThisLayerIsIn = (columnFromThisLayer) => {
                        // Same floor correction as for rows: truncating division would put column
                        // -1 in base column 0, so one is subtracted for negative columns.
                        if (columnFromThisLayer < 0)
                            return ((columnFromThisLayer + 1) / gridLayerState.worldGrid.Columns) - 1;
                        else
                            return columnFromThisLayer / gridLayerState.worldGrid.Columns;
                    };
                }
                // base layer has more than one, but not all columns
                else {

                    int spacingIfUniform;

                    // if base layer has two columns then the displacement of second line will equal length of first row on the base layer, meaning start on the second column of this layer (index 1)
                    // if base layer has three columns, then the displacement of the first starting line on the third columns will be the lengths of rows on base layer 0 + 1, etc . . .

                    CreateOriginTranslationArray(indexesInBaseLayer: baseLayer.gridLayerState.worldGrid.Columns, indexesInThisLayer: gridLayerState.worldGrid.Columns, GetBaseLayerDimension: baseLayer.gridLayerState.worldGrid.GetWidthOfWorldGridColumn_ZeroBased, GetThisLayerDimension: gridLayerState.worldGrid.GetWidthOfWorldGridColumn_ZeroBased, indexName: "column", array: ref columnTranslationArray);

                    if (IsTranslationArrayUniformlySpaced(columnTranslationArray, gridLayerState.worldGrid.Columns, out spacingIfUniform)) {

                        columnTranslationArray = null;

                        FindColumnFromBaseLayerThatColumnFromThisLayerIsIn = (columnFromThisLayer) => columnFromThisLayer < 0 ? ((columnFromThisLayer + 1) / spacingIfUniform) - 1 : columnFromThisLayer / spacingIfUniform;
                        FindColumnFromThisLayerThatLinesUpWithColumnFromBaseLayer = (columnFromBaseLayer) => columnFromBaseLayer * spacingIfUniform;
                    }
                    else {
                        FindColumnFromThisLayerThatLinesUpWithColumnFromBaseLayer = (columnFromBaseLayer) => {
                            int intraBaseLayerColumn = baseLayer.WorldGrid.ConvertEndlessGridColumnToWorldGridColumn_ZeroBased(columnFromBaseLayer); // cell column is now intra-cell column from baseLayer grid endless cells
                            int baseLayerOffset = (columnFromBaseLayer - intraBaseLayerColumn) / baseLayer.WorldGrid.Columns; // offset to the base layer intra-cell column
                            int columnTranslation = columnTranslationArray[intraBaseLayerColumn];
                            int columnTranslationExpanded = columnTranslation + (gridLayerState.worldGrid.Columns * baseLayerOffset);
                            return columnTranslationExpanded;
                        };

                        FindColumnFromBaseLayerThatColumnFromThisLayerIsIn = (columnFromThisLayer) => {
                            int intraGridColumn = gridLayerState.worldGrid.ConvertEndlessGridColumnToWorldGridColumn_ZeroBased(columnFromThisLayer); // cell column is now intra-cell column from this grid endless cells
                            int gridOffset = (columnFromThisLayer - intraGridColumn) / gridLayerState.worldGrid.Columns; // offset to the base layer intra-cell column
                            int columnTranslationToBaseGridLayer = FindCompressedIndex(0, columnTranslationArray.Length - 1, columnTranslationArray, intraGridColumn);
                            int columnTranslationToBaseGridLayerExtended = columnTranslationToBaseGridLayer + (baseLayer.gridLayerState.worldGrid.Columns * gridOffset);
                            return columnTranslationToBaseGridLayerExtended;
                        };
                    }
                }

                if (!baseLayer.gridLayerState.worldGrid.IsWorldGrid3D) {
                    FindLayerFromThisLayerThatLinesUpWithLayerFromBaseLayer = (layerFromBaseLayer) => 0;
                    FindLayerFromBaseLayerThatLayerFromThisLayerIsIn = (layerFromThisLayer) => 0;
                }
                else if (baseLayer.gridLayerState.worldGrid.Layers == gridLayerState.worldGrid.Layers) {

                    FindLayerFromThisLayerThatLinesUpWithLayerFromBaseLayer = (layerFromBaseLayer) => layerFromBaseLayer;
                    FindLayerFromBaseLayerThatLayerFromThisLayerIsIn = (layerFromThisLayer) => layerFromThisLayer;

                }
                // base layer has one layer
                else if (baseLayer.gridLayerState.worldGrid.Layers == 1) {

                    FindLayerFromThisLayerThatLinesUpWithLayerFromBaseLayer = (layerFromBaseLayer) => gridLayerState.worldGrid.Layers * layerFromBaseLayer;

                    FindLayerFromBaseLayerThatLayerFromThisLayerIsIn = (layerFromThisLayer) => {
                        // Same floor correction for negative layers. Truncation alone would map
                        // layer -1 onto base layer 0.
                        if (layerFromThisLayer < 0)
                            return ((layerFromThisLayer + 1) / gridLayerState.worldGrid.Layers) - 1;
                        else
                            return layerFromThisLayer / gridLayerState.worldGrid.Layers;
                    };
                }
                // base layer has more than one, but not all layers
                else {

                    int spacingIfUniform;

                    // if base layer has two layers then the displacement of second line will equal length of first height on the base layer, meaning start on the second layer of this layer (index 1)
                    // if base layer has three layers, then the displacement of the first starting line on the third layers will be the lengths of heights on base layer 0 + 1, etc . . .

                    CreateOriginTranslationArray(indexesInBaseLayer: baseLayer.gridLayerState.worldGrid.Layers, indexesInThisLayer: gridLayerState.worldGrid.Layers, GetBaseLayerDimension: baseLayer.gridLayerState.worldGrid.GetHeightOfWorldGridLayer_ZeroBased, GetThisLayerDimension: gridLayerState.worldGrid.GetHeightOfWorldGridLayer_ZeroBased, indexName: "layer", array: ref layerTranslationArray);

                    if (IsTranslationArrayUniformlySpaced(layerTranslationArray, gridLayerState.worldGrid.Layers, out spacingIfUniform)) {

                        layerTranslationArray = null;

                        FindLayerFromBaseLayerThatLayerFromThisLayerIsIn = (layerFromThisLayer) => layerFromThisLayer < 0 ? ((layerFromThisLayer + 1) / spacingIfUniform) - 1 : layerFromThisLayer / spacingIfUniform;
                        FindLayerFromThisLayerThatLinesUpWithLayerFromBaseLayer = (layerFromBaseLayer) => layerFromBaseLayer * spacingIfUniform;
                    }
                    else {
                        FindLayerFromThisLayerThatLinesUpWithLayerFromBaseLayer = (layerFromBaseLayer) => {
                            int intraBaseLayerLayer = baseLayer.WorldGrid.ConvertEndlessGridLayerToWorldGridLayer_ZeroBased(layerFromBaseLayer); // cell layer is now intra-cell layer from baseLayer grid endless cells
                            int baseLayerOffset = (layerFromBaseLayer - intraBaseLayerLayer) / baseLayer.WorldGrid.Layers; // offset to the base layer intra-cell layer
                            int layerTranslation = layerTranslationArray[intraBaseLayerLayer];
                            int layerTranslationExpanded = layerTranslation + (gridLayerState.worldGrid.Layers * baseLayerOffset);
                            return layerTranslationExpanded;
                        };

                        FindLayerFromBaseLayerThatLayerFromThisLayerIsIn = (layerFromThisLayer) => {
                            int intraGridLayer = gridLayerState.worldGrid.ConvertEndlessGridLayerToWorldGridLayer_ZeroBased(layerFromThisLayer); // cell layer is now intra-cell layer from this grid endless cells
                            int gridOffset = (layerFromThisLayer - intraGridLayer) / gridLayerState.worldGrid.Layers; // offset to the base layer intra-cell layer
                            int layerTranslationToBaseGridLayer = FindCompressedIndex(0, layerTranslationArray.Length - 1, layerTranslationArray, intraGridLayer);
                            int layerTranslationToBaseGridLayerExtended = layerTranslationToBaseGridLayer + (baseLayer.gridLayerState.worldGrid.Layers * gridOffset);
                            return layerTranslationToBaseGridLayerExtended;
                        };
                    }
                }

                // Each axis is converted on its own. For 2D grids the layer functions return 0.
                FindCellFromThisLayerThatLinesUpWithCellFromBaseLayer = (cellFromBaseLayer) => new Cell(FindRowFromThisLayerThatLinesUpWithRowFromBaseLayer(cellFromBaseLayer.row), FindColumnFromThisLayerThatLinesUpWithColumnFromBaseLayer(cellFromBaseLayer.column), FindLayerFromThisLayerThatLinesUpWithLayerFromBaseLayer(cellFromBaseLayer.layer));

                FindWhichCellFromBaseLayerCellFromThisLayerIsIn = (cellFromThisLayer) => new Cell(FindRowFromBaseLayerThatRowFromThisLayerIsIn(cellFromThisLayer.row), FindColumnFromBaseLayerThatColumnFromThisLayerIsIn(cellFromThisLayer.column), FindLayerFromBaseLayerThatLayerFromThisLayerIsIn(cellFromThisLayer.layer));
            }
        }

        // CreateOriginTranslationArray
        private void CreateOriginTranslationArray(int indexesInBaseLayer, int indexesInThisLayer, Func<int, float> GetBaseLayerDimension, Func<int, float> GetThisLayerDimension, string indexName, ref int[] array) {

            // initialize translation array
            array = new int[indexesInBaseLayer];

            // first index in compressed array is zero
            // (no work to do)
            array[0] = 0;

            int i = 1;
            int baseLayerIndexStart = 0;
            while (i < indexesInBaseLayer) {

                // get base layer index's dimension
                float baseLayerDimension = GetBaseLayerDimension(i - 1);

                // this grid layer's dimension starting at zero.
                float scanningLayerDimension = 0;
                bool foundAlignment = false;

                // fast forward through cells in this grid until we get to the reaches base grid cell . . .
                do {
                    scanningLayerDimension += GetThisLayerDimension(baseLayerIndexStart);
                    baseLayerIndexStart++;

                    // An approximate float comparison is used because summed lengths carry
                    // rounding error. A strict equality check would reject grids that really do
                    // line up.
                    if (Mathf.Approximately(scanningLayerDimension, baseLayerDimension)) {
                        array[i] = baseLayerIndexStart;
                        foundAlignment = true;
                        break;
                    }
                } while (baseLayerIndexStart < indexesInThisLayer);

                // If the scan runs off the end of this layer without an exact match, the grids
                // cannot be lined up and setup stops here.
                if (!foundAlignment)
                    throw new WorldGridMismatchException(String.Format("The World Grid on Layer {0} is not compatible with World Grid on the Base Layer (Layer 1). For each {1} on the World Grid on the base layer, there must exist a {1} on each sub layer that aligns with it. Could not find a {1} on the sub layer that aligned with {1} {2} on the base layer.", layerIndex + 1, indexName, i + 1));

    
                ++i;
            }
        }

        // IsTranslationArrayUniformlySpaced
        private bool IsTranslationArrayUniformlySpaced(int[] translationArray, int indexesInThisLayer, out int spacingIfUniform) {

            // Entry 0 is always 0, so entry 1 is the width of the first span. This branch only
            // runs when the base layer has at least two indexes, so index 1 exists.
            spacingIfUniform = translationArray[1];

            for (int i = 2; i < translationArray.Length; ++i) {
                if (translationArray[i] - translationArray[i - 1] != spacingIfUniform)
                    return false;
            }

            // The span of the last base index is measured against the total, because the array
            // holds only start positions.
            return indexesInThisLayer - translationArray[translationArray.Length - 1] == spacingIfUniform;
        }

        // FindCompressedIndex
        private int FindCompressedIndex(int minIndex, int maxIndex, int[] arr, int uncompressedIndex) {

            if (minIndex == maxIndex) {
                return minIndex;
            }
            else {
                int index = ((minIndex + maxIndex) / 2);

                if (uncompressedIndex == arr[index]) return index;

                else if (uncompressedIndex > arr[index]) {
                    int indexPlusOne = index + 1;

                    if (uncompressedIndex < arr[indexPlusOne])
                        return index;

                    else if (uncompressedIndex == arr[indexPlusOne])
                        return indexPlusOne;

                    else return FindCompressedIndex(indexPlusOne, maxIndex, arr, uncompressedIndex);
                }
                else {
                    int indexMinusOne = index - 1;

                    // At this point uncompressedIndex < arr[index]. If it is at or past arr[index
                    // - 1], the value falls inside the previous span.
                    if (uncompressedIndex >= arr[indexMinusOne])
                        return indexMinusOne;

                    else return FindCompressedIndex(minIndex, indexMinusOne, arr, uncompressedIndex);
                }
            }
        }

        // CreateLists
        private void CreateLists() {
            // lods, temp list and new object creator
            tempCellsNRO1 = new List<WorldCell>();
            // These are working lists, reused across operations. cellList1 holds cells to add,
            // cellList2 cells to remove, and cellList3 the pre-reset cells. The non-readonly lists
            // hold cells waiting for chunks to attach or detach. Every operation must leave them
            // empty.
            cellList1 = new ReadOnlyLODIndexedLists<WorldCell>(levelsOfDetail);
            cellList2 = new ReadOnlyLODIndexedLists<WorldCell>(levelsOfDetail);
            cellList3 = new ReadOnlyLODIndexedLists<WorldCell>(levelsOfDetail);
            cellList4 = new ReadOnlyLODIndexedLists<WorldCell>(levelsOfDetail);
            nonReadonlyList1 = new NonReadonlyLODIndexedLists<WorldCell>(levelsOfDetail);
            nonReadonlyList2 = new NonReadonlyLODIndexedLists<WorldCell>(levelsOfDetail);

            // The temp readonly lists are used by transition and single-LOD refresh code.
            tempCellsRO1 = new ReadOnlyList<WorldCell>(25);
            tempCellsRO2 = new ReadOnlyList<WorldCell>(25);

            // lod transitions
            lodTransitions = new ReadOnlyLODIndexedLists<LODTransition>[levelsOfDetail];
            // lodTransitions[to][from] holds the transitions from one LOD to another.
            for (int lod = 0; lod < lodTransitions.Length; ++lod)
                lodTransitions[lod] = new ReadOnlyLODIndexedLists<LODTransition>(levelsOfDetail);
        }

        // RegisterAllLODsWithSubController
        internal void RegisterAllLODsWithSubController() {

            primaryCellObjectSubControllerIDs = new int[levelsOfDetail];

            for (int lod = 0; lod < primaryCellObjectSubControllerIDs.Length; ++lod) {

                if (DoesLODUseGameObjects(lod)) {
                    int primaryCellObjectSubControllerID;
                    GetSubControllerForLOD(lod).Register(new LODGroup(gridLayerState.worldGrid.gridLODDetails[lod], gridLayerState.groupNames[lod], world, layerIndex + 1), out primaryCellObjectSubControllerID);

                    primaryCellObjectSubControllerIDs[lod] = primaryCellObjectSubControllerID;
                }
            }
        }

        // DeRegisterAllLODsWithSubController
        internal void DeRegisterAllLODsWithSubController(int[] idsToDeregister = null) {

            if (idsToDeregister == null)
                idsToDeregister = primaryCellObjectSubControllerIDs;

            for (int lod = 0; lod < idsToDeregister.Length; ++lod) {

                if (DoesLODUseGameObjects(lod))
                    GetSubControllerForLOD(lod).DeRegister(idsToDeregister[lod]);
            }
        }

        // RegisterLODWithSubController
        internal void RegisterLODWithSubController(int lodIndex_zeroBased) {

            int primaryCellObjectSubControllerID;
            GetSubControllerForLOD(lodIndex_zeroBased).Register(new LODGroup(gridLayerState.worldGrid.gridLODDetails[lodIndex_zeroBased], gridLayerState.groupNames[lodIndex_zeroBased], world, layerIndex + 1), out primaryCellObjectSubControllerID);

            primaryCellObjectSubControllerIDs[lodIndex_zeroBased] = primaryCellObjectSubControllerID;
        }

        // DeRegisterLODWithSubController
        internal void DeRegisterLODWithSubController(int lodIndex_zeroBased) {
            // Deregistration uses the sub controller the LOD maps to now. This matches
            // registration only if the mapping has not changed.
            DeRegisterID(lodIndex_zeroBased, primaryCellObjectSubControllerIDs[lodIndex_zeroBased]);
        }

        // DeRegisterID
        private void DeRegisterID(int lodIndex_zeroBased, int ID) {
            GetSubControllerForLOD(lodIndex_zeroBased).DeRegister(ID);
        }
        #endregion

        // Grid user queueing
        #region Functions
        // All cells know their indexes start at zero (aren't one based);
        internal void AddStartingCellUsers_ZeroBased(IList<Cell> cellsToAddUsersTo, int lodIndex) {

            // don't do anything at all if this list is empty
            if (cellsToAddUsersTo.Count == 0) return;

            foreach (Cell cell in cellsToAddUsersTo) {

                // get or create LOD level of detail user list
                int[] usersPerLOD;
                // Cells are counted per LOD. Repeated cells add more users to the same array.
                if (!startingCellUsers.TryGetValue(cell, out usersPerLOD)) {
                    usersPerLOD = GetUsersPerLODArray();
                    startingCellUsers.Add(cell, usersPerLOD);
                }

                // add the user
                ++usersPerLOD[lodIndex];
            }
        }

        // All cells know their indexes start at zero (aren't one based);
        internal void AddStartingCellUser_ZeroBased(Cell cell, int lodIndex) {

            // get or create LOD level of detail user list
            int[] usersPerLOD;
            if (!startingCellUsers.TryGetValue(cell, out usersPerLOD)) {
                usersPerLOD = GetUsersPerLODArray();
                startingCellUsers.Add(cell, usersPerLOD);
            }

            // add the user
            ++usersPerLOD[lodIndex];
        }


        internal void OnFinishedAddingStartingCellUsers() {

            // Runs only once. The first call creates the dictionary that later calls rely on.
            if (worldCells != null) return;

            worldCells = new Dictionary<Cell, WorldCell>();

            // The neighborer shares this dictionary instance, not a copy, so it sees every add and
            // remove.
            if (terrainCellNeighborer != null)
                terrainCellNeighborer.worldCells = worldCells;

            if (!DoStartingCellsNeedToBeActivated) {
                startingCellUsers = null;
            }
            else {
                using (Dictionary<Cell, int[]>.Enumerator enumerator = startingCellUsers.GetEnumerator()) {

                    while (enumerator.MoveNext()) {
                        Cell cell = enumerator.Current.Key;
                        int[] userPerLOD = enumerator.Current.Value;

                        // The cell takes the lowest LOD index with any user. An all-zero array
                        // would index past the end here.
                        int lodForCell = 0;
                        while (lodForCell < userPerLOD.Length && userPerLOD[lodForCell] == 0) lodForCell++;

                        GridLODDetails gridLODDetails = gridLayerState.worldGrid.gridLODDetails[lodForCell];
                        WorldCell newWorldCell = GetNewWorldCellWithContainersSet(lodForCell, gridLODDetails.GetCellChunksUsingCellOnEndlessGrid_ZeroBased(cell));

                        SetWorldCellData(newWorldCell, cell, ZeroBasedOriginCell, userPerLOD, lodForCell);

                        worldCells.Add(cell, newWorldCell);
                        cellList1[lodForCell].Add(newWorldCell);
                    }

                    for (int lodIndex = 0; lodIndex < levelsOfDetail; ++lodIndex) {
                        if (DoesLODUseGameObjects(lodIndex) && cellList1[lodIndex].Count > 0) {

                            PrimaryCellObjectSubController subController = GetSubControllerForLOD(lodIndex);

                            // Some sub controllers need all starting cells handed over in one
                            // frame before attaching.
                            if (subController.IsSingleFrameAttachmentPreloadingRequired) {
                                tempCellsNRO1.AddRange(cellList1[lodIndex]);
                                subController.PerformSingleFrameAttachmentPreloading(tempCellsNRO1, primaryCellObjectSubControllerIDs[lodIndex]);
                                tempCellsNRO1.Clear();
                            }
                        }
                    }
                }
            }
        }

        // ActivateStartingCells
        internal void ActivateStartingCells() {

            // Starting users are no longer needed once their world cells exist.
            startingCellUsers.Clear();
            startingCellUsers = null;

            // Attach Cell Chunks
            for (int lod = 0; lod < levelsOfDetail; ++lod) {
                if (DoesLODUseGameObjects(lod) && cellList1[lod].Count > 0) {
                    PrimaryCellObjectSubController subController = GetSubControllerForLOD(lod);
                    tempCellsNRO1.AddRange(cellList1[lod]);
                    subController.AttachCellChunksToCellsInSingleFrame(tempCellsNRO1, primaryCellObjectSubControllerIDs[lod]);
                    tempCellsNRO1.Clear();
                }
            }

            // Activate new cells and transition and reposition as neccessary
            int batchNumber = 0;
            int totalBatches = cellList1.NumLODsWithItems();

            for (int lod = 0; lod < levelsOfDetail; ++lod) {
                ReadOnlyList<WorldCell> cellsAtThisLOD = cellList1.GetReadOnlyList(lod);
                if (cellsAtThisLOD.Count > 0) {

                    ++batchNumber;

                    bool lodUsesGameObjects = DoesLODUseGameObjects(lod);

                    // Reposition And Set Layers And Tags For Cells
                    if (lodUsesGameObjects)
                        RepositionAndSetLayersAndOrTagsForCells(cellsAtThisLOD, lod);

                    // Call Pre Activation On Cells Added Listeners
                    foreach (ICellListener listener in preActivationOnCellsAdded)
                        listener.OnCellsAddedInSingleFrame(cellsAtThisLOD, false, batchNumber, totalBatches);

                    // Activate The Chunks
                    if (AutoActivateLODGameObjects(lod)) {
                        foreach (WorldCell cell in cellsAtThisLOD) {
                            for (int chunkIndex = 0; chunkIndex < cell.chunks.Length; chunkIndex++) {
                                cell.chunks[chunkIndex].SetActive(true);
                            }
                        }
                    }

                    // Perform or Call Visual Transitioning
                    if (gridLayerState.cellVisualTransitionController != null && (lodUsesGameObjects || !gridLayerState.cellVisualTransitionController.OnlyTransitionCellsUsingGameObjects))
                        gridLayerState.cellVisualTransitionController.ImmediatelyTransitionToActivatedState(cellsAtThisLOD, lodUsesGameObjects);

                    // Add to Hierarchy Organizer
                    if (lodUsesGameObjects && world.HierarchyOrganizer != null) {
                        foreach (WorldCell cell in cellsAtThisLOD) {
                            for (int chunkIndex = 0; chunkIndex < cell.chunks.Length; chunkIndex++) {
                                world.HierarchyOrganizer.AddChunkToHierarchy(cell.chunks[chunkIndex], cell);
                            }
                        }
                    }

                    // Call Post Activation On Cells Added Listeners (and event if no game objects to send event)
                    foreach (ICellListener listener in postActivationOnCellsAded)
                        listener.OnCellsAddedInSingleFrame(cellsAtThisLOD, true, batchNumber, totalBatches);
                }
            }

            // these cells now have chunks, so we're done with this list
            cellList1.ClearAll();

            AreAllWorldCellsActivated = true;
        }

        // RepositionAndSetLayersAndOrTagsForCells
        private void RepositionAndSetLayersAndOrTagsForCells(ReadOnlyList<WorldCell> cells, int LOD) {

            Action<GameObject> SetGORoot = null;
            Action<GameObject> SetGOChild = null;
            SetGOSetActions(LOD, ref SetGORoot, ref SetGOChild);

            // When no setter applies, chunks are only repositioned.
            if (SetGORoot != null) {

                // we should probably try to optimize this some day
                if (SetGOChild != null) {

                    foreach (WorldCell worldCell in cells) {

                        // Unpositioned cells have their chunks moved before tags and layers are
                        // set. Already positioned cells only get tags and layers.
                        if (!worldCell.positioned) {
                            for (int chunkIndex = 0; chunkIndex < worldCell.chunks.Length; chunkIndex++) {
                                worldCell.RepositionChunk(chunkIndex);
                                GameObject root = worldCell.chunks[chunkIndex];

                                // Set gameObject layer and tag stuff
                                SetGORoot(root);

                                // iterate through child game object hierarchies and set tags and layers
                                Transform activeParent = root.transform;
                                int activeParentChildCount = activeParent.childCount;
                                int childIndex = 0;

                                // Depth-first walk of the child hierarchy without recursion. The
                                // stacks save each parent and the child index to resume at. The
                                // loop ends once the root's children are done and the stack is
                                // empty.
                                while (childIndex < activeParentChildCount || transforms.Count > 0) {

                                    // if we've hit the end of an iteration of the current active parent, traverse back up the tree to the parent and increment the child index
                                    if (childIndex == activeParentChildCount) {
                                        activeParent = transforms.Pop();
                                        TransformInfo tInfo = transformInfos.Pop();
                                        childIndex = tInfo.childIndex;
                                        activeParentChildCount = tInfo.childCount;
                                    }
                                    else {
                                        Transform child = activeParent.GetChild(childIndex++);
                                        SetGOChild(child.gameObject);

                                        int childChildCount = child.childCount;
                                        if (childChildCount > 0) {
                                            transforms.Push(activeParent);
                                            // childIndex has already been incremented, so the
                                            // parent resumes at the next sibling.
                                            transformInfos.Push(new TransformInfo(activeParentChildCount, childIndex));
                                            childIndex = 0;
                                            activeParentChildCount = childChildCount;
                                            activeParent = child;
                                        }
                                    }
                                }
                            }

                            worldCell.positioned = true;
                        }
                        else {

                            for (int chunkIndex = 0; chunkIndex < worldCell.chunks.Length; chunkIndex++) {
                                GameObject root = worldCell.chunks[chunkIndex];

                                // Set gameObject layer and tag stuff
                                SetGORoot(root);

                                // iterate through child game object hierarchies and set tags and layers
                                Transform activeParent = root.transform;
                                int activeParentChildCount = activeParent.childCount;
                                int childIndex = 0;

                                while (childIndex < activeParentChildCount || transforms.Count > 0) {

                                    // if we've hit the end of an iteration of the current active parent, traverse back up the tree to the parent and increment the child index
                                    if (childIndex == activeParentChildCount) {
                                        activeParent = transforms.Pop();
                                        TransformInfo tInfo = transformInfos.Pop();
                                        childIndex = tInfo.childIndex;
                                        activeParentChildCount = tInfo.childCount;
                                    }
                                    else {
                                        Transform child = activeParent.GetChild(childIndex++);
                                        SetGOChild(child.gameObject);

                                        int childChildCount = child.childCount;
                                        if (childChildCount > 0) {
                                            transforms.Push(activeParent);
                                            transformInfos.Push(new TransformInfo(activeParentChildCount, childIndex));
                                            childIndex = 0;
                                            activeParentChildCount = childChildCount;
                                            activeParent = child;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // so we dont have to recalculate for each iteration of the loop
                else {

                    foreach (WorldCell worldCell in cells) {

                        if (!worldCell.positioned) {

                            for (int chunkIndex = 0; chunkIndex < worldCell.chunks.Length; chunkIndex++) {
                                worldCell.RepositionChunk(chunkIndex);
                                // Set gameObject layer and tag stuff
                                SetGORoot(worldCell.chunks[chunkIndex]);
                            }

                            worldCell.positioned = true;
                        }
                        else {

                            for (int chunkIndex = 0; chunkIndex < worldCell.chunks.Length; chunkIndex++) {
                                // Set gameObject layer and tag stuff
                                SetGORoot(worldCell.chunks[chunkIndex]);
                            }
                        }
                    }
                }
            }

            else {
                foreach (WorldCell worldCell in cells) {

                    if (!worldCell.positioned) {
                        for (int chunkIndex = 0; chunkIndex < worldCell.chunks.Length; chunkIndex++) {
                            worldCell.RepositionChunk(chunkIndex);
                        }

                        worldCell.positioned = true;
                    }
                }
            }
        }


        // AddAndRemoveCellUsers
        internal IEnumerator<YieldInstruction> AddAndRemoveCellUsers() {

            // Profiling
            ConditionalTrace.BeginSample("Adding/Removing Cell Users To Grid Layer " + (layerIndex + 1));

            // create lists of cells that need objects and cells that don't need objects anymore
            ConditionalTrace.BeginSample("Evaluating Cell Changes");

            // This fills cellList1 with new cells and cellList2 with cells that lost all users,
            // and also queues LOD transitions.
            IEnumerator<YieldInstruction> evaluateEnumerator = EvaluateCellChanges(cellList1, cellList2, false);
            while (evaluateEnumerator.MoveNext())
                yield return evaluateEnumerator.Current;

            ConditionalTrace.EndSample();

            // make checks to see which will be needed
            bool newActiveCellsExists = !cellList1.IsEmpty;
            bool transitionsExists = !lodTransitions.IsEmpty();

            // The activated flag is cleared while cells are mid-change.
            if (newActiveCellsExists || transitionsExists)
                AreAllWorldCellsActivated = false;

            // call on cells removed listeners and set cells to inactive
            if (!cellList2.IsEmpty) {

                ConditionalTrace.BeginSample("Deactivating Cells");

                IEnumerator<YieldInstruction> deactivateCells = DeactivateWorldCells(cellList2);
                while (deactivateCells.MoveNext())
                    yield return deactivateCells.Current;

                ConditionalTrace.EndSample();

                ConditionalTrace.BeginSample("Making Copy of Deactivated Cells");

                for (int lod = 0; lod < levelsOfDetail; ++lod) {

                    // Only cells whose chunks can be reused or detached are copied. Cells without
                    // game objects are pooled directly later.
                    if (!DoesLODUseGameObjects(lod) || cellList2[lod].Count == 0) continue;

                    nonReadonlyList2[lod].AddRange(cellList2[lod]);

                    yield return yieldOrContinue;
                }

                ConditionalTrace.EndSample();
            }

            // transition LOD cells and use chunks from cells deactivated by LOD transition
            if (transitionsExists) {

                ConditionalTrace.BeginSample("Transitioning LODs");

                // Transitions can take chunks from the cells just deactivated. This must run
                // before new cells are matched, so transitions get first pick.
                IEnumerator<YieldInstruction> processLODTransitions = TransitionBetweenLODs(lodTransitions, nonReadonlyList2);
                while (processLODTransitions.MoveNext())
                    yield return processLODTransitions.Current;

                ConditionalTrace.EndSample();

                if (!newActiveCellsExists)
                    AreAllWorldCellsActivated = true;
            }

            // if new cells exist, check deactivated cells to see if they have chunks that can be used by new cells
            if (newActiveCellsExists) {

                ConditionalTrace.BeginSample("Making Copy of new cells to be activated");

                for (int lod = 0; lod < levelsOfDetail; ++lod) {

                    if (!DoesLODUseGameObjects(lod)) continue;

                    nonReadonlyList1[lod].AddRange(cellList1[lod]);
                    yield return yieldOrContinue;
                }

                ConditionalTrace.EndSample();

                yield return yieldOrContinue;

                if (!nonReadonlyList2.IsEmpty) {

                    ConditionalTrace.BeginSample("Matching Deactivated Cell Chunks with new cells needing chunks");

                    // New cells on the same world-grid cell take the deactivated cells' chunks
                    // instead of loading new ones. Matched cells leave both lists.
                    IEnumerator<YieldInstruction> matchEnumerator = MatchDeactivatedChunksWithCellsNeedingChunks(nonReadonlyList2, nonReadonlyList1);
                    while (matchEnumerator.MoveNext())
                        yield return matchEnumerator.Current;

                    ConditionalTrace.EndSample();
                }
            }

            // remove attatchments from unused cells
            if (!nonReadonlyList2.IsEmpty) {

                ConditionalTrace.BeginSample("Detatching Chunks from Deactivated Cells");

                // Detaching must come before pooling, because ClearWorldCellData hands the chunk
                // array back to the creator.
                IEnumerator<YieldInstruction> detachObjectsFromCellsEnumerator = DetatchCellChunks(nonReadonlyList2);
                while (detachObjectsFromCellsEnumerator.MoveNext())
                    yield return detachObjectsFromCellsEnumerator.Current;

                ConditionalTrace.EndSample();
            }

            // return to the world cell pools
            ConditionalTrace.BeginSample("Clearing Cells and Returning them to pool");

            for (int lod = 0; lod < levelsOfDetail; ++lod) {
                List<WorldCell> cells = cellList2[lod];

                if (cells.Count == 0) continue;

                SelfCreatingPool<WorldCell> pool = GetPoolForLOD(lod);

                // Only game object LODs have a chunk array to return. Matched cells are still in
                // cellList2 and are cleared and pooled here.
                if (DoesLODUseGameObjects(lod)) {
                    foreach (WorldCell cell in cells) {
                        ClearWorldCellData(cell);
                        pool.AddObject(cell);
                    }
                }
                else {
                    foreach (WorldCell cell in cells) {
                        ClearSansChunksWorldCellData(cell);
                        pool.AddObject(cell);
                    }
                }

                cells.Clear();

                yield return yieldOrContinue;
            }

            ConditionalTrace.EndSample();

            // attach chunks to the new cells
            if (!nonReadonlyList1.IsEmpty) {

                ConditionalTrace.BeginSample("Attaching Chunks to new Cells");

                IEnumerator<YieldInstruction> attachAndActivateCellsEnumerator = AttachCellChunks(nonReadonlyList1);
                while (attachAndActivateCellsEnumerator.MoveNext())
                    yield return attachAndActivateCellsEnumerator.Current;

                ConditionalTrace.EndSample();
            }

            // done with loop
            ConditionalTrace.EndSample();
        }
        #endregion

        // World Manipulation Functions
        #region Functions

        // Call this from the world shifter
        internal IEnumerator<YieldInstruction> RemoveAllCells() {

            DestroyChunksOfInterruptedOperation();

            // Nothing to remove when there are no cells.
            if (worldCells.Count == 0) yield break;

            int addsPerFrame = DICTIONARY_ADDS_BEFORE_BREAK;
            int count = 0;

            // Every cell is queued for deactivation and detachment. A pause is taken after every
            // DICTIONARY_ADDS_BEFORE_BREAK cells, here 30.
            foreach (var worldCell in worldCells.Values) {

                cellList1[worldCell.indexOfActiveLOD].Add(worldCell);
                if (DoesLODUseGameObjects(worldCell.indexOfActiveLOD))
                    nonReadonlyList1[worldCell.indexOfActiveLOD].Add(worldCell);

                if (++count == addsPerFrame) {
                    count = 0;
                    yield return yieldOrContinue;
                }
            }

            yield return yieldOrContinue;

            // nuke the world map for good measure
            worldCells.Clear();
            AreAllWorldCellsActivated = false;

            yield return yieldOrContinue;

            // Call on cells removed listeners and deactivate cells
            IEnumerator<YieldInstruction> deactivateEnumerator = DeactivateWorldCells(cellList1);
            while (deactivateEnumerator.MoveNext())
                yield return deactivateEnumerator.Current;

            // Only LODs with game objects have chunks to detach.
            IEnumerator<YieldInstruction> detatchEnumerator = DetatchCellChunks(nonReadonlyList1);
            while (detatchEnumerator.MoveNext())
                yield return detatchEnumerator.Current;

            for (int lod = 0; lod < levelsOfDetail; ++lod) {
                List<WorldCell> cells = cellList1[lod];

                if (cells.Count == 0) continue;

                SelfCreatingPool<WorldCell> pool = GetPoolForLOD(lod);

                if (DoesLODUseGameObjects(lod)) {
                    foreach (WorldCell cell in cells) {
                        ClearWorldCellData(cell);
                        pool.AddObject(cell);
                    }
                }
                else {
                    foreach (WorldCell cell in cells) {
                        ClearSansChunksWorldCellData(cell);
                        pool.AddObject(cell);
                    }
                }

                cells.Clear();

                yield return yieldOrContinue;
            }
        }

        // DestroyChunksOfInterruptedOperation
        // An operation stopped part way (the World torn down) leaves the cells it works on in its
        // lists: the cells it adds or transitions to may lack chunks and are not in the hierarchy
        // yet, and the cells it removes or transitions from are out of worldCells with their
        // chunks. Their attached chunks are destroyed and they are dropped, so that RemoveAllCells
        // hands on only whole cells. After a finished operation the lists are empty.
        private void DestroyChunksOfInterruptedOperation() {

            List<WorldCell> cells = new List<WorldCell>(tempCellsNRO1);
            tempCellsNRO1.Clear();
            cells.AddRange(tempCellsRO1);
            cells.AddRange(tempCellsRO2);
            tempCellsRO1.Clear();
            tempCellsRO2.Clear();

            for (int lod = 0; lod < levelsOfDetail; ++lod) {
                foreach (LODIndexedLists<WorldCell> lists in new LODIndexedLists<WorldCell>[] { cellList1, cellList2, cellList3, cellList4, nonReadonlyList1, nonReadonlyList2 }) {
                    cells.AddRange(lists[lod]);
                    lists[lod].Clear();
                }

                foreach (ReadOnlyLODIndexedLists<LODTransition> transitions in lodTransitions) {
                    foreach (LODTransition transition in transitions[lod]) {
                        cells.Add(transition.transitionFrom);
                        cells.Add(transition.transitionTo);
                    }
                    transitions[lod].Clear();
                }
            }

            foreach (WorldCell cell in cells) {
                for (int i = 0; cell.chunks != null && i < cell.chunks.Length; ++i) {
                    UnityEngine.Object.Destroy(cell.chunks[i]);
                    cell.chunks[i] = null;
                }

                WorldCell cellInWorld;
                if (worldCells.TryGetValue(cell.zeroBasedCellOnEndlessGrid, out cellInWorld) && cellInWorld == cell)
                    worldCells.Remove(cell.zeroBasedCellOnEndlessGrid);
            }
        }

        // PrepGridLayerForWorldReset
        internal void PrepGridLayerForWorldReset(Cell desiredEndlessGridOriginCellFromBaseGridLayer) {
            // The desired base-layer origin is lined up on this layer, then wrapped inside the
            // grid. The difference becomes the shift applied to endless-grid cells. Example with 4
            // rows: lined-up row 9 wraps to row 1, so the shift is -8.
            Cell originCellForThisLayerLineUp = FindCellFromThisLayerThatLinesUpWithCellFromBaseLayer(desiredEndlessGridOriginCellFromBaseGridLayer);
            Cell originCellForThisLayerThatIsWithinGridBoundaries = WorldGrid.ConvertCellOnEndlessGridToCellOnWorldGrid_ZeroBased(originCellForThisLayerLineUp);
            EndlessGridCellShift = originCellForThisLayerThatIsWithinGridBoundaries - originCellForThisLayerLineUp;
            ZeroBasedOriginCell = originCellForThisLayerThatIsWithinGridBoundaries;
            OneBasedOriginCell = WorldGrid.ToOneBasedCell(ZeroBasedOriginCell);
        }

        // PreWorldShifterReset
        internal IEnumerator<YieldInstruction> PreWorldShifterReset(Vector3 shiftAmount) {

            // When no axis shifts, endless coordinates stay valid and the dictionary can keep its
            // keys.
            bool shiftEndlessGridCells = EndlessGridCellShift.Row != 0 || EndlessGridCellShift.Column != 0 || EndlessGridCellShift.Layer != 0;

            // create lists of cells that need objects and cells that don't need objects anymore
            IEnumerator<YieldInstruction> evaluateEnumerator = EvaluateCellChanges(cellList1, cellList2, true);
            while (evaluateEnumerator.MoveNext())
                yield return evaluateEnumerator.Current;

            // make checks to see which will be needed
            bool newActiveCellsExists = !cellList1.IsEmpty;
            bool transitionsExists = !lodTransitions.IsEmpty();

            if (newActiveCellsExists || transitionsExists)
                AreAllWorldCellsActivated = false;

            // call on cells removed listeners and set cells to inactive
            if (!cellList2.IsEmpty) {
                IEnumerator<YieldInstruction> deactivateEnumerator = DeactivateWorldCells(cellList2);
                while (deactivateEnumerator.MoveNext())
                    yield return deactivateEnumerator.Current;

                for (int i = 0; i < levelsOfDetail; ++i) {
                    if (!DoesLODUseGameObjects(i) || cellList2[i].Count == 0) continue;

                    nonReadonlyList2[i].AddRange(cellList2[i]);

                    yield return yieldOrContinue;
                }

            }

            // transition LOD cells and use chunks from cells deactivated by LOD transition
            if (transitionsExists) {
                IEnumerator<YieldInstruction> processLODTransitions = TransitionBetweenLODs(lodTransitions, nonReadonlyList2);
                while (processLODTransitions.MoveNext())
                    yield return processLODTransitions.Current;

                if (!newActiveCellsExists)
                    AreAllWorldCellsActivated = true;
            }

            // if new cells exist, check deactivated cells to see if they have chunks that can be used by new cells
            if (newActiveCellsExists) {

                for (int i = 0; i < levelsOfDetail; ++i) {
                    if (!DoesLODUseGameObjects(i) || cellList1[i].Count == 0) continue;

                    nonReadonlyList1[i].AddRange(cellList1[i]);

                    yield return yieldOrContinue;
                }

                if (!nonReadonlyList2.IsEmpty) {
                    IEnumerator<YieldInstruction> matchEnumerator = MatchDeactivatedChunksWithCellsNeedingChunks(nonReadonlyList2, nonReadonlyList1);
                    while (matchEnumerator.MoveNext())
                        yield return matchEnumerator.Current;
                }
            }

            // remove attatchments from unused cells
            if (!nonReadonlyList2.IsEmpty) {
                IEnumerator<YieldInstruction> detatchEnumator = DetatchCellChunks(nonReadonlyList2);
                while (detatchEnumator.MoveNext())
                    yield return detatchEnumator.Current;
            }

            // return to the world cell pools
            for (int lod = 0; lod < levelsOfDetail; ++lod) {

                List<WorldCell> cells = cellList2[lod];

                if (cells.Count == 0) continue;

                SelfCreatingPool<WorldCell> pool = GetPoolForLOD(lod);

                if (DoesLODUseGameObjects(lod)) {
                    foreach (WorldCell cell in cells) {
                        ClearWorldCellData(cell);
                        pool.AddObject(cell);
                    }
                }
                else {
                    foreach (WorldCell cell in cells) {
                        ClearSansChunksWorldCellData(cell);
                        pool.AddObject(cell);
                    }
                }

                cells.Clear();

                yield return yieldOrContinue;
            }

            // attach chunks to the new cells
            if (!nonReadonlyList1.IsEmpty) {
                IEnumerator<YieldInstruction> attachEnumerator = AttachCellChunks(nonReadonlyList1);
                while (attachEnumerator.MoveNext())
                    yield return attachEnumerator.Current;
            }

            // reposition cells and readd to dictionary
            if (worldCells.Count > 0) {

                using (Dictionary<Cell, WorldCell>.Enumerator worldCellsEnumerator = worldCells.GetEnumerator()) {
                    int count = 0;

                    // The shift check is made once outside the loop. The inner check is always
                    // true in this branch.
                    if (shiftEndlessGridCells) {

                        while (worldCellsEnumerator.MoveNext()) {

                            WorldCell worldCell = worldCellsEnumerator.Current.Value;

                            // Only positions move here. The chunks are moved later when positioned
                            // is false.
                            worldCell.position += shiftAmount;
                            worldCell.CellObjectPosition = worldCell.position + worldCell.offset;
                            worldCell.bounds = boundsGenerator.GenerateBounds(worldCell);

                            worldCell.positioned = false;

                            // only required i the base layer shifted (or if this is the base layer)
                            if (shiftEndlessGridCells) {
                                worldCell.zeroBasedCellOnEndlessGrid += EndlessGridCellShift;
                                worldCell.oneBasedCellOnEndlessGrid += EndlessGridCellShift;

                                // Keys change with the shift, so shifted cells are parked in
                                // cellList2 and re-keyed after the reset.
                                cellList2[worldCell.indexOfActiveLOD].Add(worldCell);
                            }

                            if (++count == DEACTIVATE_CALLS_BEFORE_BREAK) {
                                count = 0;
                                yield return yieldOrContinue;
                            }
                        }
                    }
                    else {

                        while (worldCellsEnumerator.MoveNext()) {

                            WorldCell worldCell = worldCellsEnumerator.Current.Value;

                            worldCell.position += shiftAmount;
                            worldCell.CellObjectPosition = worldCell.position + worldCell.offset;
                            worldCell.bounds = boundsGenerator.GenerateBounds(worldCell);

                            worldCell.positioned = false;

                            if (++count == DEACTIVATE_CALLS_BEFORE_BREAK) {
                                count = 0;
                                yield return yieldOrContinue;
                            }
                        }
                    }

                }


            }
        }

        // PostWorldShifterReset
        internal IEnumerator<YieldInstruction> PostWorldShifterReset() {

            // place all cells that survived the shift for in the new worldCells dictionary
            if (worldCells.Count > 0) {

                // only cells waiting for shift left are within the readonlylists (see cellList2[]) of the lod lists
                if (!cellList2.IsEmpty) {

                    // Clear the dictionary while it has no valid keys. Every surviving cell waits
                    // in cellList2 with its new key.
                    worldCells.Clear();

                    yield return yieldOrContinue;

                    int count = 0;

                    for (int i = 0; i < cellList2.lists.Length; ++i) {

                        ReadOnlyList<WorldCell> cells = cellList2.GetReadOnlyList(i);

                        if (cells.Count == 0) continue;

                        int countPostListAdd = count + cells.Count;

                        // A whole list is added without pausing when it stays below the per-frame
                        // limit. Otherwise the code pauses every 30 adds.
                        if (countPostListAdd < DICTIONARY_ADDS_BEFORE_BREAK) {

                            foreach (WorldCell cell in cells) {

                                worldCells.Add(cell.zeroBasedCellOnEndlessGrid, cell);
                                cell.positioned = true;
                            }

                            count = countPostListAdd;
                        }
                        else {

                            foreach (WorldCell cell in cells) {

                                worldCells.Add(cell.zeroBasedCellOnEndlessGrid, cell);
                                cell.positioned = true;

                                if (++count == DICTIONARY_ADDS_BEFORE_BREAK) {
                                    count = 0;
                                    yield return yieldOrContinue;
                                }
                            }
                        }

                        // Emptying cellList2 here is required, because later operations expect it
                        // empty.
                        cells.Clear();
                    }
                }
                // all other cells already in dictionary and have new info
                else {
                    using (Dictionary<Cell, WorldCell>.Enumerator worldCellsEnumerator = worldCells.GetEnumerator())
                        while (worldCellsEnumerator.MoveNext())
                            worldCellsEnumerator.Current.Value.positioned = true;

                    yield return yieldOrContinue;
                }
            }

            // place all new (cellList1) waiting cells in the dictionary
            if (!cellList1.IsEmpty) {
                int count = 0;

                for (int i = 0; i < cellList1.lists.Length; ++i) {

                    ReadOnlyList<WorldCell> cells = cellList1.GetReadOnlyList(i);

                    int countPostListAdd = count + cells.Count;

                    if (countPostListAdd < DICTIONARY_ADDS_BEFORE_BREAK) {
                        foreach (WorldCell cell in cells)
                            worldCells.Add(cell.zeroBasedCellOnEndlessGrid, cell);

                        count = countPostListAdd;
                    }
                    else {

                        foreach (WorldCell cell in cells) {

                            worldCells.Add(cell.zeroBasedCellOnEndlessGrid, cell);

                            if (++count == DICTIONARY_ADDS_BEFORE_BREAK) {
                                count = 0;
                                yield return yieldOrContinue;
                            }
                        }
                    }
                }

                // call activate world cells on newly placed cells
                IEnumerator<YieldInstruction> activateEnumerator = ActivateWorldCells(cellList1);
                while (activateEnumerator.MoveNext())
                    yield return activateEnumerator.Current;
            }

            AreAllWorldCellsActivated = true;
        }

        // ResetWorldViaDuplication_Phase1
        internal IEnumerator<YieldInstruction> ResetWorldViaDuplication_Phase1(Vector3 shiftAmount) {

            bool shiftEndlessGridCells = EndlessGridCellShift.Row != 0 || EndlessGridCellShift.Column != 0 || EndlessGridCellShift.Layer != 0;

            // create lists of cells that need objects and cells that don't need objects anymore
            IEnumerator<YieldInstruction> evaluateEnumerator = EvaluateCellChanges(cellList1, cellList2, true);
            while (evaluateEnumerator.MoveNext())
                yield return evaluateEnumerator.Current;

            // make checks to see which will be needed
            bool newActiveCellsExists = !cellList1.IsEmpty;
            bool transitionsExists = !lodTransitions.IsEmpty();
            bool worldCellsExists = worldCells.Count > 0;

            // This checks worldCellsExists, not transitions, because every existing cell is copied
            // and needs activating.
            if (newActiveCellsExists || worldCellsExists)
                AreAllWorldCellsActivated = false;

            // call on cells removed listeners and set cells to inactive
            if (!cellList2.IsEmpty) {
                IEnumerator<YieldInstruction> deactivateEnumerator = DeactivateWorldCells(cellList2);
                while (deactivateEnumerator.MoveNext())
                    yield return deactivateEnumerator.Current;

                for (int i = 0; i < levelsOfDetail; ++i) {
                    if (!DoesLODUseGameObjects(i) || cellList2[i].Count == 0) continue;

                    nonReadonlyList2[i].AddRange(cellList2[i]);

                    yield return yieldOrContinue;
                }

            }

            // transition LOD cells and use chunks from cells deactivated by LOD transition
            if (transitionsExists) {
                IEnumerator<YieldInstruction> processLODTransitions = TransitionBetweenLODs(lodTransitions, nonReadonlyList2);
                while (processLODTransitions.MoveNext())
                    yield return processLODTransitions.Current;
            }

            // if not, we need to make copies of the cells
            if (worldCellsExists) {

                using (Dictionary<Cell, WorldCell>.Enumerator worldCellsEnumerator = worldCells.GetEnumerator()) {
                    int opsPerFrame = DEACTIVATE_CALLS_BEFORE_BREAK;
                    int count = 0;

                    while (worldCellsEnumerator.MoveNext()) {

                        WorldCell worldCell = worldCellsEnumerator.Current.Value;

                        // Create Copy of World Cell
                        WorldCell worldCellCopyToBeShifted = CreateCopyOfWorldCell(worldCell, worldCell.indexOfActiveLOD, worldCell.NumChunks);

                        // Shift World Cell Copy
                        worldCellCopyToBeShifted.position += shiftAmount;
                        worldCellCopyToBeShifted.CellObjectPosition = worldCellCopyToBeShifted.position + worldCellCopyToBeShifted.offset;
                        worldCellCopyToBeShifted.bounds = boundsGenerator.GenerateBounds(worldCellCopyToBeShifted);
                        if (shiftEndlessGridCells) {
                            worldCellCopyToBeShifted.zeroBasedCellOnEndlessGrid += EndlessGridCellShift;
                            worldCellCopyToBeShifted.oneBasedCellOnEndlessGrid += EndlessGridCellShift;
                        }

                        cellList1[worldCellCopyToBeShifted.indexOfActiveLOD].Add(worldCellCopyToBeShifted);

                        // Store World Cell For Listeners
                        cellList3[worldCell.indexOfActiveLOD].Add(worldCell);

                        if (++count == opsPerFrame) {
                            count = 0;
                            yield return yieldOrContinue;
                        }
                    }

                }
                yield return yieldOrContinue;

                // nuke the dictionary of cells, it's wasting space
                worldCells.Clear();
                yield return yieldOrContinue;

                int counter = 0; // cannot resue counter as it's associated with a using block
                for (int i = 0; i < cellList1.lists.Length; ++i) {

                    ReadOnlyList<WorldCell> cells = cellList1.GetReadOnlyList(i);

                    int countPostListAdd = counter + cells.Count;

                    if (countPostListAdd < DICTIONARY_ADDS_BEFORE_BREAK) {
                        foreach (WorldCell cell in cells)
                            worldCells.Add(cell.zeroBasedCellOnEndlessGrid, cell);

                        counter = countPostListAdd;
                    }
                    else {

                        foreach (WorldCell cell in cells) {

                            worldCells.Add(cell.zeroBasedCellOnEndlessGrid, cell);

                            if (++counter == DICTIONARY_ADDS_BEFORE_BREAK) {
                                counter = 0;
                                yield return yieldOrContinue;
                            }
                        }
                    }
                }
            }

            // if new cells exist, check deactivated cells to see if they have chunks that can be used by new cells
            if (!cellList1.IsEmpty) {
                for (int lod = 0; lod < levelsOfDetail; ++lod) {
                    if (!DoesLODUseGameObjects(lod) || cellList1[lod].Count == 0) continue;

                    nonReadonlyList1[lod].AddRange(cellList1[lod]);

                    yield return yieldOrContinue;
                }

                if (!nonReadonlyList2.IsEmpty) {
                    IEnumerator<YieldInstruction> matchEnumerator = MatchDeactivatedChunksWithCellsNeedingChunks(nonReadonlyList2, nonReadonlyList1);
                    while (matchEnumerator.MoveNext())
                        yield return matchEnumerator.Current;
                }
            }

            // remove attatchments from unused cells
            if (!nonReadonlyList2.IsEmpty) {

                IEnumerator<YieldInstruction> detatchEnumator = DetatchCellChunks(nonReadonlyList2);
                while (detatchEnumator.MoveNext())
                    yield return detatchEnumator.Current;

            }

            // return to the world cell pools
            for (int lod = 0; lod < levelsOfDetail; ++lod) {

                List<WorldCell> cells = cellList2[lod];

                if (cells.Count == 0) continue;

                SelfCreatingPool<WorldCell> pool = GetPoolForLOD(lod);

                if (DoesLODUseGameObjects(lod)) {
                    foreach (WorldCell cell in cells) {
                        ClearWorldCellData(cell);
                        pool.AddObject(cell);
                    }
                }
                else {
                    foreach (WorldCell cell in cells) {
                        ClearSansChunksWorldCellData(cell);
                        pool.AddObject(cell);
                    }
                }

                cells.Clear();

                yield return yieldOrContinue;
            }

            // attach chunks to the new cells
            if (!nonReadonlyList1.IsEmpty) {
                IEnumerator<YieldInstruction> attachEnumerator = AttachCellChunks(nonReadonlyList1);
                while (attachEnumerator.MoveNext())
                    yield return attachEnumerator.Current;
            }

            // Cells still waiting for phase 2 stay in cellList1 until they activate.
            AreAllWorldCellsActivated = cellList1.IsEmpty;
            if (!cellList3.IsEmpty)
                PreResetWorldNeedsToBeDestroyed = true;
        }

        // ResetWorldViaDuplication_Phase2
        internal IEnumerator<YieldInstruction> ResetWorldViaDuplication_Phase2() {

            // activate new world cells
            IEnumerator<YieldInstruction> activateEnumerator = ActivateWorldCells(cellList1);
            while (activateEnumerator.MoveNext())
                yield return activateEnumerator.Current;

            AreAllWorldCellsActivated = true;

        }

        // RemovePreResetWorld
        internal IEnumerator<YieldInstruction> RemovePreResetWorld() {

            IEnumerator<YieldInstruction> deactivateEnumerator = DeactivateWorldCells(cellList3);
            while (deactivateEnumerator.MoveNext())
                yield return deactivateEnumerator.Current;

            for (int i = 0; i < levelsOfDetail; ++i) {
                if (!DoesLODUseGameObjects(i) || cellList3[i].Count == 0) continue;

                nonReadonlyList2[i].AddRange(cellList3[i]);

                yield return yieldOrContinue;
            }

            IEnumerator<YieldInstruction> detatchEnumerator = DetatchCellChunks(nonReadonlyList2);
            while (detatchEnumerator.MoveNext())
                yield return detatchEnumerator.Current;

            // Return world cells to their given pools
            for (int lod = 0; lod < levelsOfDetail; ++lod) {
                List<WorldCell> cells = cellList3[lod];

                if (cells.Count == 0) continue;

                SelfCreatingPool<WorldCell> pool = GetPoolForLOD(lod);

                if (DoesLODUseGameObjects(lod)) {
                    foreach (WorldCell cell in cells) {
                        ClearWorldCellData(cell);
                        pool.AddObject(cell);
                    }
                }
                else {
                    foreach (WorldCell cell in cells) {
                        ClearSansChunksWorldCellData(cell);
                        pool.AddObject(cell);
                    }
                }

                cells.Clear();

                yield return yieldOrContinue;
            }

            PreResetWorldNeedsToBeDestroyed = false;
        }

        // RefreshAllLODsWithNewGroupNameObjects
        internal IEnumerator<YieldInstruction> RefreshAllLODsWithNewGroupNameObjects() {

            // The old IDs are copied first, because registering overwrites
            // primaryCellObjectSubControllerIDs.
            int[] oldPrimaryCellObjectSubControllerIDs = new int[primaryCellObjectSubControllerIDs.Length];
            for (int i = 0; i < oldPrimaryCellObjectSubControllerIDs.Length; ++i)
                oldPrimaryCellObjectSubControllerIDs[i] = primaryCellObjectSubControllerIDs[i];

            // Register Grid Layer (making game object wrappers from group name list in grid and assigning their sub controllers ids)
            RegisterAllLODsWithSubController();
            yield return yieldOrContinue;

            // If World Has No Users, this will be the most efficient way to just deregister the old lods first and do nothing else
            if (worldCells.Count == 0) {
                DeRegisterAllLODsWithSubController(oldPrimaryCellObjectSubControllerIDs);
                yield return yieldOrContinue;
            }

            else {

                // Make Shallow Copies Of Each World Cell and Place Them in the new cell list spot (and on the list to be returned to their pools)
                int count = 0;
                using (Dictionary<Cell, WorldCell>.Enumerator worldCellsEnumerator = worldCells.GetEnumerator()) {

                    while (worldCellsEnumerator.MoveNext()) {

                        WorldCell worldCell = worldCellsEnumerator.Current.Value;

                        // Copies replace the originals so the new chunks can be attached while the
                        // old chunks are still shown. The originals are deactivated afterwards.
                        WorldCell worldCellCopy = CreateCopyOfWorldCell(worldCell, worldCell.indexOfActiveLOD, worldCell.NumChunks);

                        cellList1[worldCellCopy.indexOfActiveLOD].Add(worldCellCopy);
                        cellList2[worldCell.indexOfActiveLOD].Add(worldCell);

                        if (++count == WORLD_CELL_COPIES_BEFORE_BREAK) {
                            count = 0;
                            yield return yieldOrContinue;
                        }
                    }
                }

                yield return yieldOrContinue;

                // Make sure cells are not accessible
                AreAllWorldCellsActivated = false;

                // Place All New Copies Into World Cells Dictionary (overwrite value)
                for (int i = 0; i < cellList1.lists.Length; ++i) {

                    ReadOnlyList<WorldCell> cells = cellList1.GetReadOnlyList(i);

                    if (cells.Count == 0) continue;

                    int countPostListAdd = count + cells.Count;

                    if (countPostListAdd < DICTIONARY_ADDS_BEFORE_BREAK) {
                        foreach (WorldCell cell in cells)
                            worldCells[cell.zeroBasedCellOnEndlessGrid] = cell;

                        count = countPostListAdd;
                    }
                    else {

                        foreach (WorldCell cell in cells) {

                            worldCells[cell.zeroBasedCellOnEndlessGrid] = cell;

                            if (++count == DICTIONARY_ADDS_BEFORE_BREAK) {
                                count = 0;
                                yield return yieldOrContinue;
                            }
                        }
                    }
                }


                // Deactivate The Old Cells
                IEnumerator<YieldInstruction> deactivateEnumerator = DeactivateWorldCells(cellList2);
                while (deactivateEnumerator.MoveNext())
                    yield return deactivateEnumerator.Current;

                for (int lod = 0; lod < levelsOfDetail; ++lod) {
                    if (!DoesLODUseGameObjects(lod) || cellList2[lod].Count == 0) continue;

                    nonReadonlyList2[lod].AddRange(cellList2[lod]);

                    yield return yieldOrContinue;
                }

                // Detatch Chunks From The Old Cells
                IEnumerator<YieldInstruction> detatchEnumerator = DetatchCellChunks(nonReadonlyList2);
                while (detatchEnumerator.MoveNext())
                    yield return detatchEnumerator.Current;

                // Return Old Cells To Appropriate Pools
                for (int lod = 0; lod < levelsOfDetail; ++lod) {
                    List<WorldCell> cells = cellList2[lod];

                    if (cells.Count == 0) continue;

                    SelfCreatingPool<WorldCell> pool = GetPoolForLOD(lod);

                    if (DoesLODUseGameObjects(lod)) {
                        foreach (WorldCell cell in cells) {
                            ClearWorldCellData(cell);
                            pool.AddObject(cell);
                        }
                    }
                    else {
                        foreach (WorldCell cell in cells) {
                            ClearSansChunksWorldCellData(cell);
                            pool.AddObject(cell);
                        }
                    }

                    cells.Clear();

                    yield return yieldOrContinue;
                }

                // Set up new cells for list one and two
                for (int lod = 0; lod < levelsOfDetail; ++lod) {
                    if (!DoesLODUseGameObjects(lod) || cellList1[lod].Count == 0) continue;

                    nonReadonlyList1[lod].AddRange(cellList1[lod]);

                    yield return yieldOrContinue;
                }

                // Attach Cell Chunks To The New Cells
                IEnumerator<YieldInstruction> attachEnumerator = AttachCellChunks(nonReadonlyList1);
                while (attachEnumerator.MoveNext())
                    yield return attachEnumerator.Current;

                // Activate The New Cells
                IEnumerator<YieldInstruction> activateCellsEnumerator = ActivateWorldCells(cellList1);
                while (activateCellsEnumerator.MoveNext())
                    yield return activateCellsEnumerator.Current;

                AreAllWorldCellsActivated = true;

                // Deregister The Old ID's
                DeRegisterAllLODsWithSubController(oldPrimaryCellObjectSubControllerIDs);
                yield return yieldOrContinue;
            }
        }

        // RefreshLODWithNewGroupNameObjects
        internal IEnumerator<YieldInstruction> RefreshLODWithNewGroupNameObjects(int lodIndex_zeroBased) {

            int oldPrimaryCellObjectSubControllerID = primaryCellObjectSubControllerIDs[lodIndex_zeroBased];
            bool lodUsesGameObjects = DoesLODUseGameObjects(lodIndex_zeroBased);

            // Register The LOD (assuming it uses game objects) With the new Game Object Wrapper
            if (lodUsesGameObjects) {
                RegisterLODWithSubController(lodIndex_zeroBased);

                // If Lod has no cells, this will be the most efficient way to just deregister the old lod first and do nothing else
                if (worldCells.Count == 0) {

                    DeRegisterID(lodIndex_zeroBased, oldPrimaryCellObjectSubControllerID);
                    yield break;
                }
            }

            // Create The Temp Cell List If It Doesn't Already Exist (one may already exist if this LOD is being changed again while this code gets run)
            if (tempCellsNRO1 == null)
                tempCellsNRO1 = new List<WorldCell>(25);

            // Make Shallow copies of each world cell at the lod we're changing, place it on the new cells list, and the old cells list
            int count = 0;
            using (Dictionary<Cell, WorldCell>.Enumerator worldCellsEnumerator = worldCells.GetEnumerator()) {

                while (worldCellsEnumerator.MoveNext()) {

                    WorldCell worldCell = worldCellsEnumerator.Current.Value;

                    if (worldCell.indexOfActiveLOD != lodIndex_zeroBased)
                        continue;

                    WorldCell worldCellCopy = CreateCopyOfWorldCell(worldCell, worldCell.indexOfActiveLOD, worldCell.NumChunks);

                    // Add World Cell To Old Cells List
                    tempCellsRO2.Add(worldCell);

                    // Add Shallow Copy To New Cells List
                    tempCellsRO1.Add(worldCellCopy);

                    if (++count == REPOSITIONS_BEFORE_BREAK) {
                        count = 0;
                        yield return yieldOrContinue;
                    }
                }
            }

            yield return yieldOrContinue;

            // if no LODs remain at the given level of detail, there is no reason to continue - deregister and leave
            if (lodUsesGameObjects && tempCellsRO1.Count == 0) {

                DeRegisterID(lodIndex_zeroBased, oldPrimaryCellObjectSubControllerID);
            }
            else {

                // activation is temporarily off, get shutting down!
                AreAllWorldCellsActivated = false;

                // Place The New Cells In Their Position In The World Cells Dictionary, Overwriting The Old One
                foreach (WorldCell cell in tempCellsRO1) {

                    worldCells[cell.zeroBasedCellOnEndlessGrid] = cell;

                    if (++count == DICTIONARY_ADDS_BEFORE_BREAK) {
                        count = 0;
                        yield return yieldOrContinue;
                    }
                }
                // Deactivate The Old Cells 
                IEnumerator<YieldInstruction> deactivateEnumerator = DeactivateWorldCells(tempCellsRO2, lodIndex_zeroBased, 1, 1);
                while (deactivateEnumerator.MoveNext())
                    yield return deactivateEnumerator.Current;

                // The same controller handles both detach and attach. Detach passes the new ID,
                // and the old ID is deregistered separately after.
                PrimaryCellObjectSubController subController = GetSubControllerForLOD(lodIndex_zeroBased); // must deregister with the same controller it was registered with (they may differ)

                // If This LOD Uses Game Objects
                if (lodUsesGameObjects) {

                    // Detatch The Chunks From the Disabled Cells
                    tempCellsNRO1.AddRange(tempCellsRO2);
                    yield return yieldOrContinue;
                    IEnumerator<YieldInstruction> DetatchCellChunksEnumerator = subController.DetachAndProcessCellObjectsFromDeactivatedCells(tempCellsNRO1, primaryCellObjectSubControllerIDs[lodIndex_zeroBased]);
                    while (DetatchCellChunksEnumerator.MoveNext())
                        yield return DetatchCellChunksEnumerator.Current;
                    tempCellsNRO1.Clear();
                }

                SelfCreatingPool<WorldCell> pool = GetPoolForLOD(lodIndex_zeroBased);


                // Return The Old Cells To The Pools
                if (lodUsesGameObjects) {
                    foreach (WorldCell cell in tempCellsRO2) {
                        ClearWorldCellData(cell);
                        pool.AddObject(cell);
                    }
                }
                else {
                    foreach (WorldCell cell in tempCellsRO2) {
                        ClearSansChunksWorldCellData(cell);
                        pool.AddObject(cell);
                    }
                }

                tempCellsRO2.Clear();

                // Attach The Chunks To The Copy Cells
                if (lodUsesGameObjects) {
                    tempCellsNRO1.AddRange(tempCellsRO1.list);
                    yield return yieldOrContinue;
                    IEnumerator<YieldInstruction> attachEnumerator = subController.AttachCellChunksToCells(tempCellsNRO1, primaryCellObjectSubControllerIDs[lodIndex_zeroBased]);
                    while (attachEnumerator.MoveNext())
                        yield return attachEnumerator.Current;
                    tempCellsNRO1.Clear();
                }

                // Activate The New Cells
                IEnumerator<YieldInstruction> activateCellsEnumerator = ActivateWorldCells(tempCellsRO1, lodIndex_zeroBased, 1, 1);
                while (activateCellsEnumerator.MoveNext())
                    yield return activateCellsEnumerator.Current;

                // we we're we but aren't anymore, those were the days
                AreAllWorldCellsActivated = true;

                // now clear the temp cell list and move on with life
                tempCellsRO1.Clear();

                // Deregister The old key
                if (lodUsesGameObjects)
                    DeRegisterID(lodIndex_zeroBased, oldPrimaryCellObjectSubControllerID);

                yield return yieldOrContinue;
            }
        }
        #endregion

        // General Private Functions
        #region Functions
        // AttachCellChunks
        private IEnumerator<YieldInstruction> AttachCellChunks(LODIndexedLists<WorldCell> cellsNeedingCellObjects) {

            // NOTE:
            // 
            // I'm not positive, but I believe that since more complex objects will be loaded by lower levels of detail, it will be more efficient to attach these first
            // this loop iterates backwards for that purpose

            for (int lod = levelsOfDetail - 1; lod >= 0; --lod) {
                List<WorldCell> cells = cellsNeedingCellObjects[lod];

                if (cells.Count == 0) continue;

                IEnumerator<YieldInstruction> getChunksEnumerator = GetSubControllerForLOD(lod).AttachCellChunksToCells(cells, primaryCellObjectSubControllerIDs[lod]);
                while (getChunksEnumerator.MoveNext())
                    yield return getChunksEnumerator.Current;

                cells.Clear();
                yield return yieldOrContinue;
            }
        }


        private IEnumerator<YieldInstruction> DetatchCellChunks(LODIndexedLists<WorldCell> cellsNeedingDetatchment) {

            // detatch cell chunks from cells that won't need objects anymore
            // (iterate forwards here - it doesn't really matter, but I believe what we learned above, just reading about it, is that more complex objects generate more complex game objects and use more memory, so unloading those first might lead to more memory space available for added cells)
            for (int lod = 0; lod < levelsOfDetail; ++lod) {
                List<WorldCell> cells = cellsNeedingDetatchment[lod];

                if (cells.Count == 0) continue;

                IEnumerator<YieldInstruction> deactivateCellObjectsEnumerator = GetSubControllerForLOD(lod).DetachAndProcessCellObjectsFromDeactivatedCells(cells, primaryCellObjectSubControllerIDs[lod]);
                while (deactivateCellObjectsEnumerator.MoveNext())
                    yield return deactivateCellObjectsEnumerator.Current;

                cells.Clear();
                yield return yieldOrContinue;
            }
        }

        // MatchDeactivatedChunksWithCellsNeedingChunks
        private IEnumerator<YieldInstruction> MatchDeactivatedChunksWithCellsNeedingChunks(LODIndexedLists<WorldCell> deactivatedCellsWithChunks, LODIndexedLists<WorldCell> cellsNeedingChunks) {

            // Cells are matched only within the same LOD, because chunk counts and object types
            // depend on the LOD.
            for (int lod = 0; lod < deactivatedCellsWithChunks.Length; ++lod) {

                List<WorldCell> CurrentLODdeactivatedCells = deactivatedCellsWithChunks[lod];
                List<WorldCell> CurrentLODCellsNeedingChunks = cellsNeedingChunks[lod];

                if (CurrentLODdeactivatedCells.Count == 0 || CurrentLODCellsNeedingChunks.Count == 0) continue;

                // loop backwards to remove within for loop
                for (int i = CurrentLODdeactivatedCells.Count - 1; i >= 0; --i) {

                    int indexOfCellToActivateWithMatchingWorldGridCell;
                    if (DoesWorldGridCellOnCellToDeactivateMatchWorldGridCellOnAnyCellsAboutToBeActivated(CurrentLODdeactivatedCells[i].CellOnWorldGrid, CurrentLODCellsNeedingChunks, out indexOfCellToActivateWithMatchingWorldGridCell)) {

                        // A matched cell has its chunks moved out. It stays in cellList2, so the
                        // end-of-operation cleanup clears it and returns it to its pool.

                        // transfer the chunks of the soon to be inactive cell to the soon to be active cell
                        TransferChunks(CurrentLODCellsNeedingChunks[indexOfCellToActivateWithMatchingWorldGridCell], CurrentLODdeactivatedCells[i]);

                        // remove the soon to be activated cell from the needing chunks list (by LOD)
                        CurrentLODCellsNeedingChunks.RemoveAt(indexOfCellToActivateWithMatchingWorldGridCell);

                        // remove the cell from deactivated cells list (by LOD)
                        CurrentLODdeactivatedCells.RemoveAt(i);
                    }

                    yield return yieldOrContinue;
                }
            }
        }

        // DeactivateWorldCells
        private IEnumerator<YieldInstruction> DeactivateWorldCells(ReadOnlyLODIndexedLists<WorldCell> cellsToDeactivate) {

            int batchNumber = 0;
            // The batch numbers passed to listeners count only LODs that have cells.
            int totalBatches = cellsToDeactivate.NumLODsWithItems();

            for (int lod = 0; lod < cellsToDeactivate.Length; ++lod) {
                ReadOnlyList<WorldCell> CurrentLODCells = cellsToDeactivate.GetReadOnlyList(lod);

                if (CurrentLODCells.Count > 0) {
                    IEnumerator<YieldInstruction> deactivateWorldCells = DeactivateWorldCells(CurrentLODCells, lod, ++batchNumber, totalBatches);
                    while (deactivateWorldCells.MoveNext())
                        yield return deactivateWorldCells.Current;
                }
            }
        }

        // DeactivateWorldCells
        private IEnumerator<YieldInstruction> DeactivateWorldCells(ReadOnlyList<WorldCell> cellsToDeactivate, int LOD, int batchNumber, int totalBatches) {

            bool lodUsesGameObjects = DoesLODUseGameObjects(LOD);

            // Call on cell removed listeners
            foreach (ICellListener listener in preDeactivationOnCellsRemoved) {
                IEnumerator<YieldInstruction> e = listener.OnCellsRemoved(cellsToDeactivate, true, batchNumber, totalBatches);
                while (e.MoveNext())
                    yield return e.Current;

                yield return yieldOrContinue;
            }

            // Remove Cell From Hierarchy Organizer 
            if (world.HierarchyOrganizer != null && lodUsesGameObjects) {

                int count = 0;

                foreach (WorldCell cell in cellsToDeactivate) {

                    int countWithChunks = count + cell.chunks.Length;

                    // A cell that would cross the per-frame limit is removed chunk by chunk with
                    // pauses. Smaller cells are done in one go.
                    if (countWithChunks > world.HierarchyOrganizer.MinChunksToRemovePerFrame) {

                        for (int chunkIndex = 0; chunkIndex < cell.chunks.Length; chunkIndex++) {
                            world.HierarchyOrganizer.RemoveChunkFromHierarchy(cell.chunks[chunkIndex], cell);

                            if (++count == world.HierarchyOrganizer.MinChunksToRemovePerFrame) {
                                count = 0;
                                yield return yieldOrContinue;
                            }
                        }
                    }
                    else {
                        for (int chunkIndex = 0; chunkIndex < cell.chunks.Length; chunkIndex++) {
                            world.HierarchyOrganizer.RemoveChunkFromHierarchy(cell.chunks[chunkIndex], cell);
                        }
                        count = countWithChunks;
                    }
                }
            }



            // Transition Cells
            if (gridLayerState.cellVisualTransitionController != null && (lodUsesGameObjects || !gridLayerState.cellVisualTransitionController.OnlyTransitionCellsUsingGameObjects)) {

                IEnumerator<YieldInstruction> TransitionToDectivatedState = gridLayerState.cellVisualTransitionController.TransitionToDeactivatedState(cellsToDeactivate, lodUsesGameObjects);
                while (TransitionToDectivatedState.MoveNext())
                    yield return TransitionToDectivatedState.Current;

                yield return yieldOrContinue;
            }

            // Deactivate Cells
            if (lodUsesGameObjects) {

                int count = 0;

                foreach (WorldCell cell in cellsToDeactivate) {

                    int countWithChunks = count + cell.chunks.Length;

                    if (countWithChunks > DEACTIVATE_CALLS_BEFORE_BREAK) {

                        for (int chunkIndex = 0; chunkIndex < cell.chunks.Length; chunkIndex++) {

                            cell.chunks[chunkIndex].SetActive(false);

                            if (++count == DEACTIVATE_CALLS_BEFORE_BREAK) {
                                count = 0;
                                yield return yieldOrContinue;
                            }
                        }

                    }
                    else {

                        for (int chunkIndex = 0; chunkIndex < cell.chunks.Length; chunkIndex++)
                            cell.chunks[chunkIndex].SetActive(false);
    
                        
                        // count can end below the limit, so small cells add up across frames until
                        // a large one triggers the pause.
                        count = countWithChunks;
                    }
                }
            }


            foreach (ICellListener listener in postDeactivationOnCellsRemoved) {
                IEnumerator<YieldInstruction> e = listener.OnCellsRemoved(cellsToDeactivate, false, batchNumber, totalBatches);
                while (e.MoveNext())
                    yield return e.Current;

                yield return yieldOrContinue;
            }
        }

        // ActivateWorldCells
        internal IEnumerator<YieldInstruction> ActivateWorldCells(ReadOnlyLODIndexedLists<WorldCell> cellsToActivate = null) {

            // With no argument, the pending new cells in cellList1 are activated.
            if (cellsToActivate == null)
                cellsToActivate = cellList1;

            // profiling
            ConditionalTrace.BeginSample("Activating Cells on Grid Layer " + (layerIndex + 1));

            int batchNumber = 0;
            int totalBatches = cellsToActivate.NumLODsWithItems();

            // call activate world cells for each lod
            for (int lod = 0; lod < cellsToActivate.Length; ++lod) {
                ReadOnlyList<WorldCell> CurrentLODCells = cellsToActivate.GetReadOnlyList(lod);

                if (CurrentLODCells.Count > 0) {
                    IEnumerator<YieldInstruction> activateEnumerator = ActivateWorldCells(CurrentLODCells, lod, ++batchNumber, totalBatches);
                    while (activateEnumerator.MoveNext())
                        yield return activateEnumerator.Current;

                    // Each LOD list is cleared as it finishes, so cellList1 is empty afterwards.
                    CurrentLODCells.Clear();
                    yield return yieldOrContinue;
                }
            }

            ConditionalTrace.EndSample();
            AreAllWorldCellsActivated = true;

        }

        // ActivateWorldCells
        internal IEnumerator<YieldInstruction> ActivateWorldCells(ReadOnlyList<WorldCell> cellsToActivate, int LOD, int batchNumber, int totalBatches) {

            int count = 0;

            bool lodUsesGameObjects = DoesLODUseGameObjects(LOD);

            if (lodUsesGameObjects) {

                Action<GameObject> SetGORoot = null;
                Action<GameObject> SetGOChild = null;
                SetGOSetActions(LOD, ref SetGORoot, ref SetGOChild);

                if (SetGORoot != null) {

                    // we should probably try to optimize this some day
                    if (SetGOChild != null) {

                        foreach (WorldCell cell in cellsToActivate) {

                            if (!cell.positioned) {
                                for (int chunkIndex = 0; chunkIndex < cell.chunks.Length; chunkIndex++) {
                                    cell.RepositionChunk(chunkIndex);
                                    GameObject root = cell.chunks[chunkIndex];

                                    // Set gameObject layer and tag stuff
                                    SetGORoot(root);

                                    if (++count == REPOSITIONS_BEFORE_BREAK) {
                                        count = 0;
                                        yield return yieldOrContinue;
                                    }

                                    // iterate through child game object hierarchies and set tags and layers
                                    Transform activeParent = root.transform;
                                    int activeParentChildCount = activeParent.childCount;
                                    int childIndex = 0;

                                    while (childIndex < activeParentChildCount || transforms.Count > 0) {

                                        // if we've hit the end of an iteration of the current active parent, traverse back up the tree to the parent and increment the child index
                                        if (childIndex == activeParentChildCount) {
                                            activeParent = transforms.Pop();
                                            TransformInfo tInfo = transformInfos.Pop();
                                            childIndex = tInfo.childIndex;
                                            activeParentChildCount = tInfo.childCount;
                                        }
                                        else {
                                            Transform child = activeParent.GetChild(childIndex++);
                                            SetGOChild(child.gameObject);

                                            if (++count == REPOSITIONS_BEFORE_BREAK) {
                                                count = 0;
                                                yield return yieldOrContinue;
                                            }

                                            int childChildCount = child.childCount;
                                            if (childChildCount > 0) {
                                                transforms.Push(activeParent);
                                                transformInfos.Push(new TransformInfo(activeParentChildCount, childIndex));
                                                childIndex = 0;
                                                activeParentChildCount = childChildCount;
                                                activeParent = child;
                                            }
                                        }
                                    }
                                }

                                cell.positioned = true;
                            }
                            else {

                                for (int chunkIndex = 0; chunkIndex < cell.chunks.Length; chunkIndex++) {
                                    GameObject root = cell.chunks[chunkIndex];

                                    // Set gameObject layer and tag stuff
                                    SetGORoot(root);

                                    if (++count == REPOSITIONS_BEFORE_BREAK) {
                                        count = 0;
                                        yield return yieldOrContinue;
                                    }

                                    // iterate through child game object hierarchies and set tags and layers
                                    Transform activeParent = root.transform;
                                    int activeParentChildCount = activeParent.childCount;
                                    int childIndex = 0;

                                    while (childIndex < activeParentChildCount || transforms.Count > 0) {

                                        // if we've hit the end of an iteration of the current active parent, traverse back up the tree to the parent and increment the child index
                                        if (childIndex == activeParentChildCount) {
                                            activeParent = transforms.Pop();
                                            TransformInfo tInfo = transformInfos.Pop();
                                            childIndex = tInfo.childIndex;
                                            activeParentChildCount = tInfo.childCount;
                                        }
                                        else {
                                            Transform child = activeParent.GetChild(childIndex++);
                                            SetGOChild(child.gameObject);

                                            if (++count == REPOSITIONS_BEFORE_BREAK) {
                                                count = 0;
                                                yield return yieldOrContinue;
                                            }

                                            int childChildCount = child.childCount;
                                            if (childChildCount > 0) {
                                                transforms.Push(activeParent);
                                                transformInfos.Push(new TransformInfo(activeParentChildCount, childIndex));
                                                childIndex = 0;
                                                activeParentChildCount = childChildCount;
                                                activeParent = child;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // so we dont have to recalculate for each iteration of the loop
                    else {
                        foreach (WorldCell cell in cellsToActivate) {

                            if (!cell.positioned) {
                                for (int chunkIndex = 0; chunkIndex < cell.chunks.Length; chunkIndex++) {
                                    cell.RepositionChunk(chunkIndex);
                                    SetGORoot(cell.chunks[chunkIndex]);

                                    if (++count == REPOSITIONS_BEFORE_BREAK) {
                                        count = 0;
                                        yield return yieldOrContinue;
                                    }
                                }

                                cell.positioned = true;
                            }
                            else {
                                for (int chunkIndex = 0; chunkIndex < cell.chunks.Length; chunkIndex++) {
                                    // Set gameObject layer and tag stuff
                                    SetGORoot(cell.chunks[chunkIndex]);

                                    if (++count == REPOSITIONS_BEFORE_BREAK) {
                                        count = 0;
                                        yield return yieldOrContinue;
                                    }
                                }
                            }
                        }
                    }
                }

                else {
                    foreach (WorldCell cell in cellsToActivate) {

                        if (!cell.positioned) {

                            for (int chunkIndex = 0; chunkIndex < cell.chunks.Length; chunkIndex++) {
                                cell.RepositionChunk(chunkIndex);
                                if (++count == REPOSITIONS_BEFORE_BREAK) {
                                    count = 0;
                                    yield return yieldOrContinue;
                                }
                            }

                            cell.positioned = true;
                        }
                    }
                }
            }

            // Call on cell added listeners
            // use this enumerator to wait for asset loading operations to complete
            foreach (ICellListener listener in preActivationOnCellsAdded) {
                IEnumerator<YieldInstruction> e = listener.OnCellsAdded(cellsToActivate, false, batchNumber, totalBatches);
                while (e.MoveNext())
                    yield return e.Current;

                yield return yieldOrContinue;
            }

            // Activate The Cells
            if (AutoActivateLODGameObjects(LOD)) {

                count = 0;

                int maxChunksToActivateInSingleFrame = GetMaxChunksToActivateInSingleFrameForLOD(LOD);

                foreach (WorldCell cell in cellsToActivate) {

                    for (int chunkIndex = 0; chunkIndex < cell.chunks.Length; chunkIndex++) {
                        cell.chunks[chunkIndex].SetActive(true);

                        if (++count == maxChunksToActivateInSingleFrame) {
                            count = 0;
                            // This yields null to wait a real frame, unlike yieldOrContinue. A max
                            // of 0 would never match after the first increment, so nothing would
                            // be throttled.
                            yield return null;
                        }
                    }
                }
            }

            // Transition Cells
            if (gridLayerState.cellVisualTransitionController != null && (lodUsesGameObjects || !gridLayerState.cellVisualTransitionController.OnlyTransitionCellsUsingGameObjects)) {

                IEnumerator<YieldInstruction> TransitionToActivatedState = gridLayerState.cellVisualTransitionController.TransitionToActivatedState(cellsToActivate, lodUsesGameObjects);
                while (TransitionToActivatedState.MoveNext())
                    yield return TransitionToActivatedState.Current;

                yield return yieldOrContinue;
            }

            if (lodUsesGameObjects && world.HierarchyOrganizer != null) {

                count = 0;

                foreach (WorldCell cell in cellsToActivate) {

                    int countWithChunks = count + cell.chunks.Length;

                    if (countWithChunks > world.HierarchyOrganizer.MinChunksToAddPerFrame) {

                        for (int chunkIndex = 0; chunkIndex < cell.chunks.Length; chunkIndex++) {
                            world.HierarchyOrganizer.AddChunkToHierarchy(cell.chunks[chunkIndex], cell);

                            if (++count == world.HierarchyOrganizer.MinChunksToAddPerFrame) {
                                count = 0;
                                yield return yieldOrContinue;
                            }
                        }
                    }
                    else {
                        for (int chunkIndex = 0; chunkIndex < cell.chunks.Length; chunkIndex++) {
                            world.HierarchyOrganizer.AddChunkToHierarchy(cell.chunks[chunkIndex], cell);

                        }

                        count = countWithChunks;
                    }
                }
            }

            // Call On Cell Added Listeners
            foreach (ICellListener listener in postActivationOnCellsAded) {
                IEnumerator<YieldInstruction> e = listener.OnCellsAdded(cellsToActivate, true, batchNumber, totalBatches);
                while (e.MoveNext())
                    yield return e.Current;

                yield return yieldOrContinue;
            }

        }

        // EvaluateCellChanges
        private IEnumerator<YieldInstruction> EvaluateCellChanges(LODIndexedLists<WorldCell> cellsToActivate, LODIndexedLists<WorldCell> cellsToDeactivate, bool isWorldResetting) {

            using (Dictionary<Cell, int[]>.Enumerator enumerator = changeInCellUsers.GetEnumerator()) {
                while (enumerator.MoveNext()) {
                    // iterate changes in cell users
                    Cell cellWhoseUsersChanged = enumerator.Current.Key;
                    int[] changeInUsers = enumerator.Current.Value;

                    // get the world cell, if it exists at the endless location, we're just changing its users
                    WorldCell worldCell;
                    // An existing cell only has its user counts adjusted. A cell that loses every
                    // user is removed, and one whose top LOD changes is replaced by a copy at the
                    // new LOD.
                    if (worldCells.TryGetValue(cellWhoseUsersChanged, out worldCell)) {


                        // update its users and determine whether or not LOD level needs to be changed
                        bool LODChanged;
                        worldCell.UpdateUsers(changeInUsers, out LODChanged);

                        // if the LOD changes, that means it either needs to be deactivated or LOD transitions need to happen
                        if (LODChanged) {
                            if (!worldCell.DoesCellHaveUsers) {
                                cellsToDeactivate[worldCell.indexOfPreviousLOD].Add(worldCell);
                                // Removing from worldCells while iterating changeInCellUsers is
                                // allowed, because the enumerator belongs to the other dictionary.
                                worldCells.Remove(cellWhoseUsersChanged);
                            }
                            else {

                                GridLODDetails lodDetails = gridLayerState.worldGrid.gridLODDetails[worldCell.indexOfActiveLOD];

                                // The copy gets a chunk count for the new LOD and a recomputed
                                // offset. Its chunks come from reuse or the sub controller later.
                                WorldCell transitionTo = CreateCopyOfWorldCell(worldCell, worldCell.indexOfActiveLOD, lodDetails.GetCellChunksUsingCellOnWorldGrid(worldCell.CellOnWorldGrid));
                                transitionTo.offset = lodDetails.OffsetCalculator.CalculateOffset(transitionTo.dimensions);
                                transitionTo.CellObjectPosition = transitionTo.offset + transitionTo.position;
                                transitionTo.bounds = boundsGenerator.GenerateBounds(transitionTo);

                                // A pooled transition is used when one is available.
                                LODTransition transition = (!lodTransitionCreator.HasObject) ? new LODTransition() : lodTransitionCreator.GetObject();
                                transition.transitionFrom = worldCell;
                                transition.transitionTo = transitionTo;

                                // queue the transition, indexed by the LOD being transitioned to and the LOD being transitioned from
                                lodTransitions[transitionTo.indexOfActiveLOD][worldCell.indexOfPreviousLOD].Add(transition);

                                // cell has changed LODs, reassign the new cell to the world cell dictionary
                                worldCells[cellWhoseUsersChanged] = transitionTo;
                            }
                        }
                    }
                    // if it doesn't, we need to create a cell to associate the users with
                    else {

                        // A new cell's active LOD is the lowest index with a positive change.
                        int indexOfActiveLOD = -1;
                        for (int i = 0; i < changeInUsers.Length; i++) {
                            if (changeInUsers[i] > 0) {
                                indexOfActiveLOD = i;
                                break;
                            }
                        }

                        // Adding a new cell with no users on any LOD means the change bookkeeping
                        // is corrupt, so this stops.
                        if (indexOfActiveLOD == -1)
                            throw new InvalidOperationException("Uh oh, something broke . . . an add user operation has been initiated but there are no users on any LOD for the given grid layer. This should not happen under any circumstances. Please contact me at the following email with your invoice number: support@vendor.example - Sorry for the inconvenience!");

                        GridLODDetails lodDetails = gridLayerState.worldGrid.gridLODDetails[indexOfActiveLOD];
                        Cell actualEndlessCell;

                        // if we're resetting the whole world . . .which is done when travelling down a negative axis (deactivating cells on that end), the 
                        // cells residing outside the desired origin cell are poorly positioned relative to the world's origin, their positioning is based on 
                        // how far away they are from hte player (which has moved way down the axis and decreased in index which increases because of the endless
                        // grid "higher layer of cells") . . . meaning their fake cell needs to be changed to its actual cell in world coordinates . . .
                        if (isWorldResetting)
                            actualEndlessCell = cellWhoseUsersChanged + EndlessGridCellShift;
                        else
                            actualEndlessCell = cellWhoseUsersChanged;

                        // create, initialize and set up the new world cell for operations and add it to the world cells dictionary
                        worldCell = GetNewWorldCellWithContainersSet(indexOfActiveLOD, lodDetails.GetCellChunksUsingCellOnEndlessGrid_ZeroBased(actualEndlessCell));
                        SetWorldCellData(worldCell, actualEndlessCell, ZeroBasedOriginCell, changeInUsers, indexOfActiveLOD);
                        cellsToActivate[worldCell.indexOfActiveLOD].Add(worldCell);

                        // we can't add now phantom world cells to the dictionary during a world shift and they also don't need to be added
                        // since the dictionary is rebuilt after the world shift
                        if (!isWorldResetting)
                            worldCells.Add(actualEndlessCell, worldCell);
                    }

                    // release user list and dictionary changeInCellUsers 
                    ReturnUsersPerLODArray(changeInUsers, true);

                    yield return yieldOrContinue;

                    // derefrernce world cell to ensure no multiple dictionary assignment errors
                    worldCell = null;
                }
            }

            // empty the change in cell users dictionary
            changeInCellUsers.Clear();
        }

        // TransitionBetweenLODs
        private IEnumerator<YieldInstruction> TransitionBetweenLODs(ReadOnlyLODIndexedLists<LODTransition>[] transitionsToProcess, LODIndexedLists<WorldCell> deactivatedCells) {

            // evaluate cell transitions using cells that will be deactivated from LOD transitions
            // clean up textures and return inactive cells to cell pool
            ConditionalTrace.BeginSample("Finding deactivated chunks For reuse");

            // for each lod level
            for (int toLOD = 0; toLOD < transitionsToProcess.Length; ++toLOD) {
                // Transitions into LODs without game objects need no chunks.
                if (!DoesLODUseGameObjects(toLOD)) continue;

                // Chunks can only be reused from cells that were previously at the destination
                // LOD, since deactivatedCells is indexed by LOD.
                List<WorldCell> cellsThatMightHaveObjects = deactivatedCells[toLOD];

                // if there are no cells in the deactivate cells pool for the lod we're currently processing, we know for sure that 
                // nothing will be usable and we needn't do any checking . . .
                if (cellsThatMightHaveObjects.Count == 0) {

                    for (int fromLOD = 0; fromLOD < transitionsToProcess.Length; ++fromLOD) {

                        if (toLOD == fromLOD) continue;

                        List<LODTransition> transitionsNeedingObjects = transitionsToProcess[toLOD][fromLOD];

                        if (transitionsNeedingObjects.Count == 0) continue;

                        foreach (LODTransition transition in transitionsNeedingObjects) {
                            nonReadonlyList1[toLOD].Add(transition.transitionTo);
                        }
                    }
                }
                // if there are cells in the deactivate cells pool for the lod we're currently processing, we need to check 
                // each transition against the deactivated cells to see if any have cell chunk reuse potential
                else {

                    for (int fromLOD = 0; fromLOD < transitionsToProcess.Length; ++fromLOD) {
                        if (toLOD == fromLOD) continue;

                        List<LODTransition> transitionsNeedingObjects = transitionsToProcess[toLOD][fromLOD];

                        if (transitionsNeedingObjects.Count == 0)
                            continue;

                        // for each transition
                        foreach (LODTransition transition in transitionsNeedingObjects) {

                            // search through the deactivated cells to see if any use the same grid cell as this newly activated cell
                            int matchingCellIndex;
                            if (TryFindMatchingCell(transition.transitionTo.CellOnWorldGrid, cellsThatMightHaveObjects, out matchingCellIndex)) {

                                // if there is a match, transfer the chunks to the new cell
                                TransferChunks(transition.transitionTo, cellsThatMightHaveObjects[matchingCellIndex]);

                                // remove the cell from the list that might have matches (no need to check against the object until it's found a match)
                                cellsThatMightHaveObjects.RemoveAt(matchingCellIndex);
                                yield return yieldOrContinue;
                            }
                            // if we don't, this cell needs chunks, so add it to the list
                            else {
                                nonReadonlyList1[toLOD].Add(transition.transitionTo);
                            }
                        }

                        yield return yieldOrContinue;

                        // if no more deactivated cells can be reused, every remaining transition needs new chunks
                        if (cellsThatMightHaveObjects.Count == 0) {

                            // With no deactivated cells left, the remaining source LODs are queued
                            // without searching. Starting at ++fromLOD continues past the current
                            // one.
                            for (++fromLOD; fromLOD < transitionsToProcess.Length; ++fromLOD) {
                                if (toLOD == fromLOD) continue;

                                transitionsNeedingObjects = transitionsToProcess[toLOD][fromLOD];

                                if (transitionsNeedingObjects.Count == 0) continue;

                                foreach (LODTransition remainingTransition in transitionsNeedingObjects)
                                    nonReadonlyList1[toLOD].Add(remainingTransition.transitionTo);

                                yield return yieldOrContinue;
                            }

                            break;
                        }
                    }
                }
            }

            ConditionalTrace.EndSample();

            // attach chunks to new cells
            if (!nonReadonlyList1.IsEmpty) {

                ConditionalTrace.BeginSample("Loading chunks for LOD cells that couldn't use chunks from deactivated cells.");

                IEnumerator<YieldInstruction> e = AttachCellChunks(nonReadonlyList1);
                while (e.MoveNext())
                    yield return e.Current;

                ConditionalTrace.EndSample();
            }

            // perform transitions in batches, from lod0 to lod1, from lod0 to lod2, from lod1 to lod0, from lod1 to lod2, ...
            int batchNumber = 0;
            int totalBatches = 0;

            for (int toLOD = 0; toLOD < transitionsToProcess.Length; ++toLOD)
                totalBatches += transitionsToProcess[toLOD].NumLODsWithItems();

            for (int toLOD = 0; toLOD < transitionsToProcess.Length; ++toLOD) {
                for (int fromLOD = 0; fromLOD < transitionsToProcess.Length; ++fromLOD) {

                    if (toLOD == fromLOD) continue;
                    ReadOnlyList<LODTransition> CurrentLODTransitions = transitionsToProcess[toLOD].GetReadOnlyList(fromLOD);
                    if (CurrentLODTransitions.Count > 0) {

                        ConditionalTrace.BeginSample(String.Format("Transitioning from LOD {0} to LOD {1}", fromLOD + 1, toLOD + 1));

                        IEnumerator<YieldInstruction> e = TransitionBetweenLODs(CurrentLODTransitions, fromLOD, toLOD, ++batchNumber, totalBatches, deactivatedCells);
                        while (e.MoveNext())
                            yield return e.Current;

                        ConditionalTrace.EndSample();
                    }
                }
            }
        }


        // TransitionBetweenLODs
        private IEnumerator<YieldInstruction> TransitionBetweenLODs(ReadOnlyList<LODTransition> lodTransitions, int fromLOD, int toLOD, int batchNumber, int totalBatches, LODIndexedLists<WorldCell> deactivatedCells) {

            int count = 0;

            bool doToCellsUseGameObjects = DoesLODUseGameObjects(toLOD);
            bool doFromCellsUseGameObjects = DoesLODUseGameObjects(fromLOD);
            CellVisualTransitionController lodTransitioner = gridLayerState.cellVisualTransitionController;

            // The shared temp lists are filled per batch and cleared at the end, so batches must
            // not overlap.
            ReadOnlyList<WorldCell> transitionToCells = tempCellsRO1;
            ReadOnlyList<WorldCell> transitionFromCells = tempCellsRO2;

            // setup work for this batch of LOD transitions
            ConditionalTrace.BeginSample("Performing pre transition setup");
            foreach (LODTransition transition in lodTransitions) {
                transitionToCells.Add(transition.transitionTo);
                transitionFromCells.Add(transition.transitionFrom);
                // The transition object is cleared and pooled here, because only the cell lists
                // are used from this point.
                transition.transitionFrom = null;
                transition.transitionTo = null;
                lodTransitionCreator.AddObject(transition);
            }
            ConditionalTrace.EndSample();

            lodTransitions.Clear();

            if (doToCellsUseGameObjects) {

                Action<GameObject> SetGORoot = null;
                Action<GameObject> SetGOChild = null;
                SetGOSetActions(toLOD, ref SetGORoot, ref SetGOChild);

                if (SetGORoot != null) {

                    // we should probably try to optimize this some day
                    if (SetGOChild != null) {

                        ConditionalTrace.BeginSample("Repositioning and setting chunk root and child tags and or layers");

                        foreach (WorldCell cell in transitionToCells) {

                            if (!cell.positioned) {
                                for (int chunkIndex = 0; chunkIndex < cell.chunks.Length; chunkIndex++) {
                                    cell.RepositionChunk(chunkIndex);
                                    GameObject root = cell.chunks[chunkIndex];

                                    // Set gameObject layer and tag stuff
                                    SetGORoot(root);

                                    if (++count == REPOSITIONS_BEFORE_BREAK) {
                                        count = 0;
                                        yield return yieldOrContinue;
                                    }

                                    // iterate through child game object hierarchies and set tags and layers
                                    Transform activeParent = root.transform;
                                    int activeParentChildCount = activeParent.childCount;
                                    int childIndex = 0;

                                    while (childIndex < activeParentChildCount || transforms.Count > 0) {

                                        // if we've hit the end of an iteration of the current active parent, traverse back up the tree to the parent and increment the child index
                                        if (childIndex == activeParentChildCount) {
                                            activeParent = transforms.Pop();
                                            TransformInfo tInfo = transformInfos.Pop();
                                            childIndex = tInfo.childIndex;
                                            activeParentChildCount = tInfo.childCount;
                                        }
                                        else {
                                            Transform child = activeParent.GetChild(childIndex++);
                                            SetGOChild(child.gameObject);

                                            if (++count == REPOSITIONS_BEFORE_BREAK) {
                                                count = 0;
                                                yield return yieldOrContinue;
                                            }

                                            int childChildCount = child.childCount;
                                            if (childChildCount > 0) {
                                                transforms.Push(activeParent);
                                                transformInfos.Push(new TransformInfo(activeParentChildCount, childIndex));
                                                childIndex = 0;
                                                activeParentChildCount = childChildCount;
                                                activeParent = child;
                                            }
                                        }
                                    }
                                }

                                cell.positioned = true;
                            }
                            else {

                                for (int chunkIndex = 0; chunkIndex < cell.chunks.Length; chunkIndex++) {
                                    GameObject root = cell.chunks[chunkIndex];

                                    // Set gameObject layer and tag stuff
                                    SetGORoot(root);

                                    if (++count == REPOSITIONS_BEFORE_BREAK) {
                                        count = 0;
                                        yield return yieldOrContinue;
                                    }
                                    // iterate through child game object hierarchies and set tags and layers
                                    Transform activeParent = root.transform;
                                    int activeParentChildCount = activeParent.childCount;
                                    int childIndex = 0;

                                    while (childIndex < activeParentChildCount || transforms.Count > 0) {

                                        // if we've hit the end of an iteration of the current active parent, traverse back up the tree to the parent and increment the child index
                                        if (childIndex == activeParentChildCount) {
                                            activeParent = transforms.Pop();
                                            TransformInfo tInfo = transformInfos.Pop();
                                            childIndex = tInfo.childIndex;
                                            activeParentChildCount = tInfo.childCount;
                                        }
                                        else {
                                            Transform child = activeParent.GetChild(childIndex++);
                                            SetGOChild(child.gameObject);

                                            if (++count == REPOSITIONS_BEFORE_BREAK) {
                                                count = 0;
                                                yield return yieldOrContinue;
                                            }

                                            int childChildCount = child.childCount;
                                            if (childChildCount > 0) {
                                                transforms.Push(activeParent);
                                                transformInfos.Push(new TransformInfo(activeParentChildCount, childIndex));
                                                childIndex = 0;
                                                activeParentChildCount = childChildCount;
                                                activeParent = child;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        ConditionalTrace.EndSample();
                    }
                    // so we dont have to recalculate for each iteration of the loop
                    else {

                        ConditionalTrace.BeginSample("Repositioning and setting chunk root tags and or layers");

                        foreach (WorldCell cell in transitionToCells) {

                            if (!cell.positioned) {
                                for (int chunkIndex = 0; chunkIndex < cell.chunks.Length; chunkIndex++) {
                                    cell.RepositionChunk(chunkIndex);
                                    SetGORoot(cell.chunks[chunkIndex]);

                                    if (++count == REPOSITIONS_BEFORE_BREAK) {
                                        count = 0;
                                        yield return yieldOrContinue;
                                    }
                                }

                                cell.positioned = true;
                            }
                            else {

                                for (int chunkIndex = 0; chunkIndex < cell.chunks.Length; chunkIndex++) {

                                    // Set gameObject layer and tag stuff
                                    SetGORoot(cell.chunks[chunkIndex]);

                                    if (++count == REPOSITIONS_BEFORE_BREAK) {
                                        count = 0;
                                        yield return yieldOrContinue;
                                    }
                                }
                            }
                        }

                        ConditionalTrace.EndSample();
                    }
                }

                else {
                    ConditionalTrace.BeginSample("Repositioning chunks");

                    foreach (WorldCell cell in transitionToCells) {

                        if (!cell.positioned) {
                            for (int chunkIndex = 0; chunkIndex < cell.chunks.Length; chunkIndex++) {
                                cell.RepositionChunk(chunkIndex);

                                if (++count == REPOSITIONS_BEFORE_BREAK) {
                                    count = 0;
                                    yield return yieldOrContinue;
                                }
                            }

                            cell.positioned = true;
                        }
                    }

                    ConditionalTrace.EndSample();
                }
            }

            // Call on cell removed listeners
            ConditionalTrace.BeginSample("Notifying listeners cells removed (pre-deactivation)");

            foreach (ICellListener listener in LOD_preDeactivationOnCellsRemoved) {
                IEnumerator<YieldInstruction> e = listener.OnCellsRemoved(transitionFromCells, true, batchNumber, totalBatches);
                while (e.MoveNext())
                    yield return e.Current;

                yield return yieldOrContinue;
            }

            ConditionalTrace.EndSample();


            // Remove Cell From Hierarchy Organizer 
            if (doFromCellsUseGameObjects && world.HierarchyOrganizer != null) {
                ConditionalTrace.BeginSample("Removing Chunks from Hierarchy Organizer");

                count = 0;
                foreach (WorldCell cell in transitionFromCells) {

                    int countWithChunks = count + cell.chunks.Length;

                    if (countWithChunks > world.HierarchyOrganizer.MinChunksToRemovePerFrame) {

                        for (int chunkIndex = 0; chunkIndex < cell.chunks.Length; chunkIndex++) {

                            world.HierarchyOrganizer.RemoveChunkFromHierarchy(cell.chunks[chunkIndex], cell);

                            if (++count == world.HierarchyOrganizer.MinChunksToRemovePerFrame) {
                                count = 0;
                                yield return yieldOrContinue;
                            }
                        }
                    }
                    else {
                        for (int chunkIndex = 0; chunkIndex < cell.chunks.Length; chunkIndex++) {
                            world.HierarchyOrganizer.RemoveChunkFromHierarchy(cell.chunks[chunkIndex], cell);
                        }
                        count += cell.chunks.Length;
                    }
                }

                ConditionalTrace.EndSample();
            }

            // Call On Cells Pre Added
            ConditionalTrace.BeginSample("Notifying listeners cells added (pre-activation)");

            foreach (ICellListener listener in LOD_preActivationOnCellsAdded) {
                IEnumerator<YieldInstruction> e = listener.OnCellsAdded(transitionToCells, false, batchNumber, totalBatches);
                while (e.MoveNext())
                    yield return e.Current;

                yield return yieldOrContinue;
            }

            ConditionalTrace.EndSample();

            // Activate cells
            if (AutoActivateLODGameObjects(toLOD)) {

                ConditionalTrace.BeginSample("Activating Chunks");

                count = 0;

                int maxActivates = GetMaxChunksToActivateInSingleFrameForLOD(toLOD);
                foreach (WorldCell cell in transitionToCells) {

                    int countWithChunks = count + cell.chunks.Length;

                    if (countWithChunks > maxActivates) {

                        // Overkill, prevents constant checks for count after each chunk is activated
                        for (int chunkIndex = 0; chunkIndex < cell.chunks.Length; chunkIndex++) {
                            cell.chunks[chunkIndex].SetActive(true);

                            if (++count == maxActivates) {
                                count = 0;
                                yield return yieldOrContinue;
                            }
                        }
                    }
                    else {
                        for (int chunkIndex = 0; chunkIndex < cell.chunks.Length; chunkIndex++) {
                            cell.chunks[chunkIndex].SetActive(true);
                        }

                        count += cell.chunks.Length;
                    }

                }

                ConditionalTrace.EndSample();
            }

            // Transition Cells
            if (lodTransitioner != null) {

                if (!lodTransitioner.OnlyTransitionCellsUsingGameObjects || (doToCellsUseGameObjects && doFromCellsUseGameObjects)) {
                    ConditionalTrace.BeginSample("Using Cell Visual Transition Controller to transition between levels of details");

                    IEnumerator<YieldInstruction> TransitionToLOD = lodTransitioner.TransitionBetweenLevelsOfDetail(transitionFromCells, doFromCellsUseGameObjects, transitionToCells, doToCellsUseGameObjects);
                    while (TransitionToLOD.MoveNext())
                        yield return TransitionToLOD.Current;

                    ConditionalTrace.EndSample();
                }
                else if (doToCellsUseGameObjects) {
                    ConditionalTrace.BeginSample("Using Cell Visual Transition Controller to set new LOD cells to activated state");
                    IEnumerator<YieldInstruction> TransitionToActivatedState = lodTransitioner.TransitionToActivatedState(transitionToCells, doToCellsUseGameObjects);
                    while (TransitionToActivatedState.MoveNext())
                        yield return TransitionToActivatedState.Current;

                    ConditionalTrace.EndSample();
                }
                else if (doFromCellsUseGameObjects) {
                    ConditionalTrace.BeginSample("Using Cell Visual Transition Controller to set old LOD cells to deactivated state");
                    IEnumerator<YieldInstruction> TransitionToDectivatedState = lodTransitioner.TransitionToDeactivatedState(transitionFromCells, doFromCellsUseGameObjects);
                    while (TransitionToDectivatedState.MoveNext())
                        yield return TransitionToDectivatedState.Current;

                    ConditionalTrace.EndSample();
                }
            }

            // Deactivate old cells and reuse their chunks if they use 
            if (doFromCellsUseGameObjects) {

                ConditionalTrace.BeginSample("Deactivating old LOD cells and returning them to pool");

                for (int j = 0; j < transitionFromCells.Count; ++j) {
                    // TRANSFER TOGGLES
                    WorldCell fromCell = transitionFromCells[j];
                    // from and to cells match index for index, because both lists were filled in
                    // the same loop, so the toggle carries over.
                    transitionToCells[j].Toggle = fromCell.Toggle;

                    int countWithChunks = count + fromCell.chunks.Length;

                    if (countWithChunks > DEACTIVATE_CALLS_BEFORE_BREAK) {

                        for (int chunkIndex = 0; chunkIndex < fromCell.chunks.Length; chunkIndex++) {
                            fromCell.chunks[chunkIndex].SetActive(false);

                            if (++count == DEACTIVATE_CALLS_BEFORE_BREAK) {
                                count = 0;
                                yield return yieldOrContinue;
                            }
                        }
                    }
                    else {
                        for (int chunkIndex = 0; chunkIndex < fromCell.chunks.Length; chunkIndex++) {
                            fromCell.chunks[chunkIndex].SetActive(false);
                        }

                        count += fromCell.chunks.Length;
                    }

                    // The old cell is filed under the LOD it left, where later reuse passes and
                    // cleanup will find it.
                    deactivatedCells[fromCell.indexOfPreviousLOD].Add(fromCell);
                }

                ConditionalTrace.EndSample();
            }
            else {
                ConditionalTrace.BeginSample("Returning deactivated cells to pool");

                for (int j = 0; j < transitionFromCells.Count; ++j) {
                    // TRANSFER TOGGLES
                    WorldCell fromCell = transitionFromCells[j];
                    transitionToCells[j].Toggle = fromCell.Toggle;


                    deactivatedCells[fromCell.indexOfPreviousLOD].Add(fromCell);
                }

                ConditionalTrace.EndSample();
            }


            // Call on cell removed listeners
            ConditionalTrace.BeginSample("Notifying listeners cells removed (post-deactivation)");

            foreach (ICellListener listener in LOD_postDeactivationOnCellsRemoved) {
                IEnumerator<YieldInstruction> e = listener.OnCellsRemoved(transitionFromCells, false, batchNumber, totalBatches);
                while (e.MoveNext())
                    yield return e.Current;

                yield return yieldOrContinue;
            }

            ConditionalTrace.EndSample();

            // Add New LOD Cells To Hierarchy Organizer
            if (doToCellsUseGameObjects && world.HierarchyOrganizer != null) {
                ConditionalTrace.BeginSample("Adding new LOD chunks to Hierarchy Organizer");

                count = 0;

                foreach (WorldCell cell in transitionToCells) {

                    int countWithChunks = count + cell.chunks.Length;

                    if (countWithChunks > world.HierarchyOrganizer.MinChunksToAddPerFrame) {

                        for (int chunkIndex = 0; chunkIndex < cell.chunks.Length; chunkIndex++) {

                            world.HierarchyOrganizer.AddChunkToHierarchy(cell.chunks[chunkIndex], cell);

                            if (++count == world.HierarchyOrganizer.MinChunksToAddPerFrame) {
                                count = 0;
                                yield return yieldOrContinue;
                            }
                        }
                    }
                    else {
                        for (int chunkIndex = 0; chunkIndex < cell.chunks.Length; chunkIndex++) {
                            world.HierarchyOrganizer.AddChunkToHierarchy(cell.chunks[chunkIndex], cell);
                        }
                        count += cell.chunks.Length;
                    }
                }

                ConditionalTrace.EndSample();
            }


            // Call On Cells Post Added
            ConditionalTrace.BeginSample("Notifying listeners cells added (post-activation)");

            foreach (ICellListener listener in LOD_postActivationOnCellsAded) {
                IEnumerator<YieldInstruction> e = listener.OnCellsAdded(transitionToCells, true, batchNumber, totalBatches);
                while (e.MoveNext())
                    yield return e.Current;

                yield return yieldOrContinue;
            }

            ConditionalTrace.EndSample();

            transitionToCells.Clear();
            transitionFromCells.Clear();
        }

        // TransferChunks
        private void TransferChunks(WorldCell transferTo, WorldCell transferFrom) {

            // Runs up to the target's length. The source needs at least that many chunks, which
            // holds when both are on the same world cell and LOD. The source slots are nulled so
            // ownership moves to the target.
            for (int i = 0; i < transferTo.chunks.Length; ++i) {
                transferTo.chunks[i] = transferFrom.chunks[i];
                transferFrom.chunks[i] = null;
            }

            // Reused chunks sit at the old cell's position, so they must be repositioned.
            transferTo.positioned = false;
        }

        // DoesWorldGridCellOnCellToDeactivateMatchWorldGridCellOnAnyCellsAboutToBeActivated
        private bool DoesWorldGridCellOnCellToDeactivateMatchWorldGridCellOnAnyCellsAboutToBeActivated(Cell worldGridCellOnCellToDeactivate, List<WorldCell> cellsAboutToBeActivatedThatNeedObject, out int indexOfCellToActivateWithMatchingWorldGridCell) {

            int j = cellsAboutToBeActivatedThatNeedObject.Count;
            for (int i = 0; i < j; ++i) {

                if (cellComparer.Equals(worldGridCellOnCellToDeactivate, cellsAboutToBeActivatedThatNeedObject[i].CellOnWorldGrid)) {
                    indexOfCellToActivateWithMatchingWorldGridCell = i;
                    return true;
                }
            }

            indexOfCellToActivateWithMatchingWorldGridCell = -1;
            return false;
        }

        // TryFindMatchingCell
        private bool TryFindMatchingCell(Cell worldGridCellToMatch, List<WorldCell> searchCells, out int matchingCellIndex) {

            int j = searchCells.Count;
            for (int i = 0; i < j; ++i) {
                if (cellComparer.Equals(worldGridCellToMatch, searchCells[i].CellOnWorldGrid)) {
                    matchingCellIndex = i;
                    return true;
                }
            }

            matchingCellIndex = -1;
            return false;
        }

        #endregion

        // Public Utility Functions
        // =========================

        #region Functions
        // TryGetWorldCellOfEndlessGridCell
        internal bool TryGetWorldCellOfEndlessGridCell(Cell cellOnEndlessGrid, out WorldCell worldCell) {

            // Returns false before OnFinishedAddingStartingCellUsers has created the dictionary.
            if (worldCells == null) {
                worldCell = null;
                return false;
            }

            return worldCells.TryGetValue(cellOnEndlessGrid, out worldCell);
        }

        internal int[] GetUsersPerLODArray() {
            return usersPerLODCreator.GetObject();
        }

        internal void ReturnUsersPerLODArray(int[] array, bool zeroOutArray) {
            if (zeroOutArray)
                for (int i = 0; i < array.Length; ++i)
                    array[i] = 0;

            usersPerLODCreator.AddObject(array);
        }

        // GetNewWorldCellWithContainersSet
        private WorldCell GetNewWorldCellWithContainersSet(int LOD, int numChunks) {

            // get new or recycled world cell
            var worldCell = GetPoolForLOD(LOD).GetObject();

            // set container information for the world cell
            worldCell.World = world;
            worldCell.WorldGrid = gridLayerState.worldGrid;
            worldCell.GridLayer = layerIndex + 1; // 1 based index
            worldCell.gridLayer = this;
            worldCell.usersPerLOD = GetUsersPerLODArray();
            // Cells with no chunks keep whatever chunk array they already had.
            if (numChunks > 0)
                worldCell.chunks = chunkCreator.GetObjectWithArrayLength(numChunks);
            worldCell.NumChunks = numChunks;

            return worldCell;
        }

        // CreateCopyOfWorldCell
        private WorldCell CreateCopyOfWorldCell(WorldCell worldCell, int LOD, int numChunks) {

            WorldCell newWorldCell = GetNewWorldCellWithContainersSet(LOD, numChunks);

            // set copy value properties
            newWorldCell.Toggle = worldCell.Toggle;
            newWorldCell.dimensions = worldCell.dimensions;
            newWorldCell.bounds = worldCell.bounds;
            newWorldCell.position = worldCell.position;
            newWorldCell.offset = worldCell.offset;
            newWorldCell.positioned = false; // no chunks yet
            newWorldCell.CellObjectPosition = worldCell.CellObjectPosition;
            newWorldCell.zeroBasedCellOnEndlessGrid = worldCell.zeroBasedCellOnEndlessGrid;
            newWorldCell.oneBasedCellOnEndlessGrid = worldCell.oneBasedCellOnEndlessGrid;
            newWorldCell.oneBasedCellOnWorldGrid = worldCell.oneBasedCellOnWorldGrid;
            newWorldCell.oneBasedBaseCellThisCellResidesIn = worldCell.oneBasedBaseCellThisCellResidesIn;
            newWorldCell.indexOfActiveLOD = worldCell.indexOfActiveLOD;
            newWorldCell.LevelOfDetail = newWorldCell.indexOfActiveLOD + 1;
            newWorldCell.indexOfPreviousLOD = worldCell.indexOfPreviousLOD;
            newWorldCell.totalUsers = worldCell.totalUsers;

            for (int i = 0; i < newWorldCell.usersPerLOD.Length; ++i)
                newWorldCell.usersPerLOD[i] = worldCell.usersPerLOD[i];

            return newWorldCell;
        }

        // SetWorldCellData
        private void SetWorldCellData(WorldCell worldCell, Cell cellOnEndlessGrid, Cell worldOriginCellToBasePositionOn, int[] usersPerLOD, int indexOfActiveLOD) {

            worldCell.indexOfActiveLOD = indexOfActiveLOD;
            worldCell.LevelOfDetail = indexOfActiveLOD + 1;
            worldCell.zeroBasedCellOnEndlessGrid = cellOnEndlessGrid;
            worldCell.oneBasedCellOnEndlessGrid = gridLayerState.worldGrid.ToOneBasedCell(cellOnEndlessGrid);
            Cell cellOnWorldGrid_ZeroBased = gridLayerState.worldGrid.ConvertCellOnEndlessGridToCellOnWorldGrid_ZeroBased(cellOnEndlessGrid);
            worldCell.oneBasedCellOnWorldGrid = gridLayerState.worldGrid.ToOneBasedCell(cellOnWorldGrid_ZeroBased);
            // The base layer is its own base, so its base cell is its own endless cell.
            if (layerIndex == 0)
                worldCell.oneBasedBaseCellThisCellResidesIn = worldCell.oneBasedCellOnEndlessGrid;
            else {
                Cell baseCellThisCellResidesIn = FindWhichCellFromBaseLayerCellFromThisLayerIsIn(cellOnEndlessGrid);
                worldCell.oneBasedBaseCellThisCellResidesIn = WorldGrid.ToOneBasedCell(baseCellThisCellResidesIn);
            }

            worldCell.position = world.GetPositionOfEndlessGridCellUsingTheoreticalInputLayerOriginCell_ZeroBased(cellOnEndlessGrid, worldOriginCellToBasePositionOn, this);
            worldCell.dimensions = gridLayerState.worldGrid.GetDimensionsOfWorldGridCell_ZeroBased(cellOnWorldGrid_ZeroBased);
            worldCell.bounds = boundsGenerator.GenerateBounds(worldCell);
            GridLODDetails gridLODDetail = gridLayerState.worldGrid.gridLODDetails[indexOfActiveLOD];
            worldCell.offset = gridLODDetail.OffsetCalculator.CalculateOffset(worldCell.dimensions);
            worldCell.CellObjectPosition = worldCell.position + worldCell.offset;
            worldCell.positioned = false; // no chunks yet
            worldCell.Toggle = false;
            worldCell.SetInitialUsers(usersPerLOD);
        }

        // ClearWorldCellData
        private void ClearWorldCellData(WorldCell cell) {

            // The chunk array goes back to the creator without being cleared, so detaching must
            // have run first.
            chunkCreator.AddObject(cell.chunks);
            cell.chunks = null;

            ClearSansChunksWorldCellData(cell);
        }

        // ClearSansChunksWorldCellData (gets called by ClearWorldCellData)
        private void ClearSansChunksWorldCellData(WorldCell cell) {

            ReturnUsersPerLODArray(cell.usersPerLOD, true);
            cell.usersPerLOD = null;
            cell.Toggle = false;
            cell.positioned = false;
            cell.World = null;
            cell.WorldGrid = null;
        }

        // SetGOSetActions
        private void SetGOSetActions(int LOD, ref Action<GameObject> SetGORoot, ref Action<GameObject> SetGOChild) {

            bool lodSetLayer = SetGOLayerForLOD(LOD);
            bool lodSetTag = SetGOTagForLOD(LOD);


            // The root setter is chosen first. The child setter stays null when no child update is
            // wanted, and callers then skip walking the hierarchy.
            if (lodSetLayer) {
                goLayerToSet = GetGOLayerForLOD(LOD);
                bool lodSetChildLayers = SetChildGOLayersForLOD(LOD);

                // set layer and tag
                if (lodSetTag) {
                    goTagToSet = GetGOTagForLOD(LOD);
                    SetGORoot = SetGOLayerAndTag;
                    bool lodSetChildTags = SetChildGOTagsForLOD(LOD);

                    // When the root gets both layer and tag, children may get both, only the
                    // layer, only the tag, or nothing.
                    if (lodSetChildLayers) {
                        // set child layer and child tag
                        if (lodSetChildTags)
                            SetGOChild = SetGOLayerAndTag;
                        // set child layer
                        else SetGOChild = SetGOLayer;
                    }
                    else {
                        // set just child tag, no action if no child setters
                        if (lodSetChildTags)
                            SetGOChild = SetGOTag;
                    }
                }
                // set just layer
                else {
                    SetGORoot = SetGOLayer;

                    if (lodSetChildLayers)
                        SetGOChild = SetGOLayer;
                }
            }
            // set just tag
            else if (lodSetTag) {
                goTagToSet = GetGOTagForLOD(LOD);
                SetGORoot = SetGOTag;
                bool lodSetChildTags = SetChildGOTagsForLOD(LOD);

                // set just child tag, no action if no child setters
                if (lodSetChildTags)
                    SetGOChild = SetGOTag;
            }
        }
        #endregion

        // Private Structs
        #region Structs
        private struct TransformInfo {
            public readonly int childCount;
            public readonly int childIndex;

            public TransformInfo(int childCount, int childIndex) { this.childCount = childCount; this.childIndex = childIndex; }
        }

        #endregion

        // Private Classes
        #region Classes
        private class LODTransition {
            public WorldCell transitionFrom;
            public WorldCell transitionTo;

            public LODTransition() { }
        }

        private class LODGroup : ILODGroup {
            public int GridLayer { get; private set; }

            public string GroupName { get; private set; }

            public World World { get; private set; }

            public GridLODDetails GridLODDetails { get; private set; }

            public LODGroup(GridLODDetails gridLODDetails, string groupName, World world, int gridLayer) {

                World = world;
                GridLayer = gridLayer;
                GroupName = groupName;
                GridLODDetails = gridLODDetails;
            }
        }

        #endregion
    }
}

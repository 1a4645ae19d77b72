using System;
using UnityEngine;

namespace DynamicLoadingKit
{
    /// <summary>
    /// This class represents a User-Defined World's level of detail. Create and configure these components to define the load / unload behavior for your level. 
    /// </summary>
    [Serializable]
    public class GridLODDetails
    {
        #region Fields
        /// <summary>
        /// The arbitrarily-named group that this gridLOD belongs to. Use this name to reference the GridLOD in inspectors.
        /// </summary>
        [SerializeField]
        internal string groupName = "LOD1";
        /// <summary>
        /// The vector offset where this level of detail's chunks will be grouped. This offset applies to the group only, and not the chunks themselves.
        /// </summary>
        [SerializeField]
        internal Vector3 positionOffset = new Vector3(0, 0, 0);
        /// <summary>
        /// Specifies what the naming convention will be for an object that belongs to this level of detail. For example, if your chunks are named Chunk_0, Chunk_1, Chunk_2, etc.... Cell_0-0, Cell_0-1, Cell_1-0, a GameObject world would have the Chunk Naming Convention, while a 2DSprite World would have the Non-Chunk Naming Convention. You can specify what prefixes and postfixes should be applied when referencing the cell.
        /// </summary>
        [SerializeField]
        internal NamingConvention namingConvention;
        /// <summary>
        /// Setting this to Unity_Terrain makes Initialize clear chunking and keep only the y part
        /// of positionOffset.
        /// </summary>
        [SerializeField]
        internal CellObjectType cellObjectType = CellObjectType.Non_Terrain_Game_Object;
        /// <summary>
        /// Chunk count per cell. One entry, or all-equal entries, become a single constant;
        /// otherwise the array is indexed by cell using the grid's dimensions.
        /// </summary>
        [SerializeField]
        private int[] cellChunks = new int[1] { 2 };
        [SerializeField]
        private bool utilizeCellChunking = false;
        /// <summary>
        /// Passed to the offset calculator as the offset for the axis the world type does not use.
        /// </summary>
        [SerializeField]
        private float unusedAxisOffset = 0.0f;

        /// <summary>
        /// Not serialized, so it always starts as false when loaded.
        /// </summary>
        internal bool ignoreGroupNameInPersistentData = false;
        #endregion


        #region Properties
        public CellObjectType CellObjectType
        {
            get { return cellObjectType; }
        }

        /// <summary>
        /// Specify the name of this GridLOD here via an inspector. For example, you could have two GridLOD's that each have a different collider-related behavior. One GridLOD's GroupName could be "Colliders" (without quotes) and the other could be called "NoColliders" (without quotes). This makes accessing an individual WorldGrid's LevelOfDetail easy.
        /// </summary>
        /// <value>The name of the group.</value>
        public string GroupName
        {
            get { return groupName; }
        }

        /// <summary>
        /// The level of detail that the gridLOD objects is referencing.
        /// </summary>
        /// <value>The level of detail.</value>
        public int LevelOfDetail
        {
            get;
            private set;
        }

        /// <summary>
        /// The naming convention that this level of detail employs. Values are on a per-level-of-detail basis, enabling you to specify different formatting options per LOD.
        /// </summary>
        /// <value>The naming convention.</value>
        public INamingConvention NamingConvention
        {
            get;
            private set;
        }

        internal IOffsetCalculator OffsetCalculator
        {
            get;
            private set;
        }

        public bool UsesTerrain
        {
            get;
            private set;
        }

        public bool UtilizesCellChunking
        {
            get { return utilizeCellChunking; }
        }

        public WorldGridBase WorldGrid
        {
            get;
            private set;
        }
        #endregion



        #region Handle Initialization
        /// <summary>
        /// Must run before any GetCellChunks call, because it builds the indexer those calls depend
        /// on. It may also change positionOffset, utilizeCellChunking and cellChunks, so running it
        /// a second time uses the altered values.
        /// </summary>
        internal void Initialize(WorldGridBase worldGrid, int levelOfDetail)
        {
            WorldGrid = worldGrid;
            LevelOfDetail = levelOfDetail;

            bool worldIs3D = (worldGrid.WorldType == WorldType.Three_Dimensional);

            if(cellObjectType == CellObjectType.Unity_Terrain)
            {
                // Terrain keeps only its vertical offset; x and z are zeroed before the offset
                // calculator is built below, so the calculator sees the zeroed values.
                this.positionOffset = new Vector3(0, positionOffset.y, 0);
                this.UsesTerrain = true;
                // Cleared before the naming convention is chosen, so terrain always gets the
                // non-chunked naming.
                this.utilizeCellChunking = false;
            }
            else
                this.UsesTerrain = false;

            NamingConvention = NamingConventionExtensions.GetCorrectNamingConvention(namingConvention, worldIs3D, utilizeCellChunking);
            CreateOffsetCalculator(worldGrid.WorldType);
            if(cellObjectType == CellObjectType.None)
            {
                // No cell object type means zero chunks for every cell.
                cellChunksArrayIndexer = new ConstantValueIndexer<int>(0);
                cellChunks = null;
            }
            else if(!utilizeCellChunking)
            {
                cellChunksArrayIndexer = new ConstantValueIndexer<int>(1);
                // The array is dropped after conversion to a constant, so a later Initialize on
                // this instance sees null in cellChunks.
                cellChunks = null;
            }
            else if(cellChunks.Length == 1 || cellChunks.AreAllValuesTheSame())
            {
                // For example, {4, 4, 4} collapses to a constant of 4 and avoids per-cell lookups.
                int singleValue = cellChunks[0];
                cellChunksArrayIndexer = new ConstantValueIndexer<int>(singleValue);
                cellChunks = null;
            }
            else // Cell Chunks is a non-zero length array with values in it
            {
                // The last check we must do to determine the type of CellBasedIndexer to create is whether or not the LOD is part of a 3D World.
                if(worldIs3D)
                    cellChunksArrayIndexer = CellBasedIndexerCreator.CreateIndexerFor3DArray(cellChunks, worldGrid.Rows, worldGrid.Columns, worldGrid.Layers);
                else
                    cellChunksArrayIndexer = CellBasedIndexerCreator.CreateIndexerFor2DArray(cellChunks, worldGrid.Rows, worldGrid.Columns);
            }
        }

        private void CreateOffsetCalculator(WorldType worldGridType)
        {
            OffsetCalculator = OffsetCalculatorCreator.CreateOffsetCalculator(worldGridType, positionOffset, unusedAxisOffset);
        }
        #endregion

        #region Indexer related variables
        private CellBasedIndexer<int> cellChunksArrayIndexer;
        #endregion

        #region Methods to Access Cell Chunks Value for a Given Cell
        public int GetCellChunksUsingCellOnEndlessGrid(Cell cellOnEndlessGrid)
        {
            // The public variants convert to zero-based cells first; the _ZeroBased variants
            // expect the caller to have done that already.
            return cellChunksArrayIndexer.GetValueByCellOnEndlessGrid(WorldGrid.ToZeroBasedCell(cellOnEndlessGrid));
        }

        internal int GetCellChunksUsingCellOnEndlessGrid_ZeroBased(Cell cellOnEndlessGrid_zeroBased)
        {
            return cellChunksArrayIndexer.GetValueByCellOnEndlessGrid(cellOnEndlessGrid_zeroBased);
        }


        public int GetCellChunksUsingCellOnWorldGrid(Cell cellOnWorldGrid)
        {
            return cellChunksArrayIndexer.GetValueByCellOnWorldGrid(WorldGrid.ToZeroBasedCell(cellOnWorldGrid));
        }

        internal int GetCellChunksUsingCellOnWorldGrid_ZeroBased(Cell cellOnWorldGrid_zeroBased)
        {
            return cellChunksArrayIndexer.GetValueByCellOnWorldGrid(cellOnWorldGrid_zeroBased);
        }

        internal int GetCellChunksUsingArrayIndex(int arrayIndex)
        {
            return cellChunksArrayIndexer.GetValueByArrayIndex(arrayIndex);
        }
        #endregion
    }
}

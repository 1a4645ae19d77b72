using System;
using System.Collections.Generic;
using UnityEngine;

namespace DynamicLoadingKit
{
    [Serializable]
    public class LoadingPattern
    {

        [SerializeField]
        [HideInInspector]
        //This is used to copy the pattern to the repeating pattern field
        private int repositoryID;

        [SerializeField]
        private string name;
        [SerializeField]
        private bool is3D;
        [SerializeField]
        private bool usesLOD;
        [SerializeField]
        private int levelsOfDetail;

        [SerializeField]
        private int worldGridRows;
        [SerializeField]
        private int worldGridColumns;
        [SerializeField]
        private int worldGridLayers;

        [SerializeField]
        private int sectionRows;
        [SerializeField]
        private int sectionColumns;
        [SerializeField]
        private int sectionLayers;

        [SerializeField]
        private int innerAreaRows;
        [SerializeField]
        private int innerAreaColumns;
        [SerializeField]
        private int innerAreaLayers;

        [SerializeField]
        internal CellPattern[] cellPatterns;

        [SerializeField]
        [HideInInspector]
        //Used in the CellPatternEditor
        private int indexOfCellWithIndividualPatternBeingViewed;

        [SerializeField]
        [HideInInspector]
        private EditingPage editingPage = EditingPage.Universal_Pattern;

        //----------------------------------------------------------------

        [NonSerialized]
        private CellPattern defaultCellPattern;

        //A two/three dimensional cell comparer is used depending if 2D/3D is being used.
        [NonSerialized]
        private Dictionary<Cell, CellPattern> cellPatternDictionary;

        //This func returns the pattern for a given cell.
        //If the loading pattern uses a universal pattern with no null default pattern, then
        //this func always returns the default pattern.
        //
        //Else, this func will try to return the map found in the dictionary.
        //If the lookup key (the cell) is not found, the null pattern is returned, and the
        //null pattern is the default cell pattern.
        [NonSerialized]
        private Func<Cell, CellPattern> RetrievePattern;

        /// <summary>
        /// Chosen once in InitializeLoadingPattern from is3D and usesLOD, so the per-element loop
        /// makes no branch checks.
        /// </summary>
        [NonSerialized]
        private Func<PatternElement, Cell, int, DetailedCell> CreateDetailedCell;

        //----------------------------------------------------------------
        //These two fields are assuredly set to the correct loading pattern type
        //before anything else is done.

        //What loading pattern type it is
        [NonSerialized]
        private LoadingPatternType loadingPatternType;

        //This is needed to tell the dynamic level of detail group how many different levels
        //of detail camera trackers are required.  It equals the max amount of levels of detail 
        //of all cell patterns + 1
        [NonSerialized]
        private int maxLevelsOfDetail;

        //Only these two fields are accessible
        public bool Is3D
        {
            get
            {
                return is3D;
            }
        }

        public LoadingPatternType LoadingPatternType
        {
            get
            {
                return loadingPatternType;
            }
            private set
            {
                loadingPatternType = value;
            }
        }
        public int MaxLevelsOfDetail
        {
            get
            {
                return maxLevelsOfDetail;
            }
            private set
            {
                maxLevelsOfDetail = value;
            }
        }

        //----------------------------------------------------------------

        public string Name
        {
            get
            {
                return name;
            }
        }

        internal int RepositoryID
        {
            get
            {
                return repositoryID;
            }
        }
        internal int InnerAreaColumns
        {
            get
            {
                return innerAreaColumns;
            }
        }
        internal int InnerAreaLayers
        {
            get
            {
                return innerAreaLayers;
            }
        }
        internal int InnerAreaRows
        {
            get
            {
                return innerAreaRows;
            }
        }

        internal int SectionColumns
        {
            get
            {
                return sectionColumns;
            }
        }
        internal int SectionLayers
        {
            get
            {
                return sectionLayers;
            }
        }
        internal int SectionRows
        {
            get
            {
                return sectionRows;
            }
        }

        //----------------------------------------------------------------

        internal LoadingPatternType GetPreInitLoadingPatternType()
        {
            // Mirrors the choice made in InitializeLoadingPattern so the type can be read before
            // initialization: index 0 when it is the only pattern, otherwise index 1, because
            // index 0 may be null when per-cell patterns exist.
            if (cellPatterns.Length == 1)
                return cellPatterns[0].LoadingPatternType;
            return cellPatterns[1].LoadingPatternType;
        }

        internal void InitializeLoadingPattern()
        {
            //Always retrieve the first pattern.
            defaultCellPattern = cellPatterns[0];
            if (defaultCellPattern != null)
                defaultCellPattern.Initialize(this);

            //If there is only one pattern, and it is not null, then the RetrievePattern method is delegated to a func
            //that will always return the single default pattern without regards to the cell.
            if (cellPatterns.Length == 1)
            {
                // Index 0 is the default pattern and may be null only when further per-cell
                // patterns follow; a lone null entry cannot serve any cell, so initialization
                // stops here.
                if (defaultCellPattern == null)
                    throw new LoadingPatternException("A loading pattern was found with a single null cell pattern. This may happen on Uniform Sectioned patterns for unknown reasons. Please contact me at support@vendor.example with your Unity Version, invoice number, this error code, and any other information you think will be helpful.");

                RetrievePattern = delegate (Cell cell)
                {
                    return defaultCellPattern;
                };
                MaxLevelsOfDetail = defaultCellPattern.LevelsOfDetail;
                LoadingPatternType = defaultCellPattern.LoadingPatternType;

            }
            //Else, the loading pattern is setup to use the dictionary to try to retrieve the cells pattern.
            else
            {
                //The default pattern may be null.  If it is non null then use it to set the loading pattern type and
                //max levels of detail.
                if (defaultCellPattern != null)
                {
                    MaxLevelsOfDetail = defaultCellPattern.LevelsOfDetail;
                    LoadingPatternType = defaultCellPattern.LoadingPatternType;
                }
                else
                {
                    MaxLevelsOfDetail = 0;
                    // With a null default, index 1 decides the loading pattern type, which assumes
                    // every per-cell pattern shares one type; max levels of detail start at 0 and
                    // are raised by the loop over patterns 1 to n.
                    LoadingPatternType = cellPatterns[1].LoadingPatternType;
                }

                //Add the rest of the cell patterns (1 -> n) to the dictionary and init them.
                //Also ensure that the max levels of detail is correct.
                CreateDictionaryAndInitializeCellPatterns();

                //Delegate the RetrievePattern method to the cellPatternDictionary.
                //If the key is not present, the default pattern is returned.
                RetrievePattern = delegate (Cell cell)
                {
                    CellPattern cellPattern;
                    // A miss falls back to the default pattern, which may be null here;
                    // AddCells_ZeroBased would then throw when it reads PatternElements.
                    if (!cellPatternDictionary.TryGetValue(cell, out cellPattern))
                        cellPattern = defaultCellPattern;
                    return cellPattern;
                };

            }


            //Create the cell generator.
            //The cell generator reads the pattern from the cell pattern around a key mainzero cell, then
            //generates detail cells for each cell in cell pattern.
            if (is3D)
            {
                if (usesLOD)
                {
                    // Cell positions are the first inner-area cell plus the element's offset; for
                    // example, an offset of (-1, 2) from (5, 5) yields (4, 7). Without LOD every
                    // cell gets detail level 0.
                    CreateDetailedCell = delegate (PatternElement patternElement, Cell firstCellInInnerArea, int gridLayerIndex)
                    {
                        var offset = patternElement.offsetFromMainCell;
                        return new DetailedCell(new Cell(firstCellInInnerArea.row + offset.row, firstCellInInnerArea.column + offset.column, firstCellInInnerArea.layer + offset.layer), gridLayerIndex, patternElement.LOD);
                    };
                }
                else
                {
                    CreateDetailedCell = delegate (PatternElement patternElement, Cell firstCellInInnerArea, int gridLayerIndex)
                    {
                        var offset = patternElement.offsetFromMainCell;
                        return new DetailedCell(new Cell(firstCellInInnerArea.row + offset.row, firstCellInInnerArea.column + offset.column, firstCellInInnerArea.layer + offset.layer), gridLayerIndex, 0);
                    };
                }
            }
            else
            {
                if (usesLOD)
                {
                    // The 2D variants build cells without a layer and ignore offset.layer.
                    CreateDetailedCell = delegate (PatternElement patternElement, Cell firstCellInInnerArea, int gridLayerIndex)
                    {
                        var offset = patternElement.offsetFromMainCell;
                        return new DetailedCell(new Cell(firstCellInInnerArea.row + offset.row, firstCellInInnerArea.column + offset.column), gridLayerIndex, patternElement.LOD);
                    };
                }
                else
                {
                    CreateDetailedCell = delegate (PatternElement patternElement, Cell firstCellInInnerArea, int gridLayerIndex)
                    {
                        var offset = patternElement.offsetFromMainCell;
                        return new DetailedCell(new Cell(firstCellInInnerArea.row + offset.row, firstCellInInnerArea.column + offset.column), gridLayerIndex, 0);
                    };
                }
            }

            //For these pattern types the innerAreaLayers/Rows/Columns values are reset to 1.
            if (LoadingPatternType == LoadingPatternType.NonUniformCustomShape ||
                 LoadingPatternType == LoadingPatternType.NonUniformRing)
            {
                // These types place patterns around a single key cell, so the inner area shrinks
                // to one cell. This overwrites the serialized values on this instance, so CopyTo
                // called after initialization copies 1s rather than the authored sizes.
                innerAreaLayers = innerAreaRows = innerAreaColumns = 1;
            }
            //At this point, don't need a reference to the cellPatterns anymore--its in a dictionary
            cellPatterns = null;
        }
        private void CreateDictionaryAndInitializeCellPatterns()
        {
            //A two/three dimensional cell comparer is used depending if 2D/3D is being used.
            EqualityComparer<Cell> cellComparer;
            if (is3D)
                cellComparer = new ThreeDimensionalCellComparer();
            else
                cellComparer = new TwoDimensionalCellComparer();

            //Don't need to add a reference to the default pattern, this is a different pattern.
            cellPatternDictionary = new Dictionary<Cell, CellPattern>(cellPatterns.Length - 1, cellComparer);

            //For all of the other patterns, ensure that the max levels of detail increases if necessary
            for (int i = 1; i < cellPatterns.Length; i++)
            {

                //Init the cell pattern
                cellPatterns[i].Initialize(this);

                //update the max LOD
                if (cellPatterns[i].LevelsOfDetail > MaxLevelsOfDetail)
                    MaxLevelsOfDetail = cellPatterns[i].LevelsOfDetail;

                //Add the cell pattern to the dictionary.
                cellPatternDictionary.Add(cellPatterns[i].MainCell, cellPatterns[i]);
            }
        }

        /// <summary>
        /// Appends to the caller's list without clearing it, so several key cells can accumulate
        /// into one list. RetrievePattern and CreateDetailedCell exist only after
        /// InitializeLoadingPattern; calling this earlier throws.
        /// </summary>
        internal void AddCells_ZeroBased(Cell keyCell, Cell firstCellInInnerArea, int gridLayerIndex, List<DetailedCell> cells)
        {
            var cellPattern = RetrievePattern(keyCell);
            for (int i = 0; i < cellPattern.PatternElements.Length; i++)
                cells.Add(CreateDetailedCell(cellPattern.PatternElements[i], firstCellInInnerArea, gridLayerIndex));
        }

        //This method is used for copying a LoadingPattern into another loading Pattern object.
        internal void CopyTo(LoadingPattern copyTo)
        {
            // Copies only serialized authoring data; delegates, the dictionary and derived values
            // are left for copyTo to rebuild in its own InitializeLoadingPattern. levelsOfDetail,
            // editing state and the viewed-cell index are not transferred.
            copyTo.repositoryID = repositoryID;
            copyTo.name = name;
            copyTo.is3D = is3D;
            copyTo.usesLOD = usesLOD;
            copyTo.worldGridRows = worldGridRows;
            copyTo.worldGridColumns = worldGridColumns;
            copyTo.worldGridLayers = worldGridLayers;
            copyTo.innerAreaRows = innerAreaRows;
            copyTo.innerAreaColumns = innerAreaColumns;
            copyTo.innerAreaLayers = innerAreaLayers;
            copyTo.sectionRows = sectionRows;
            copyTo.sectionColumns = sectionColumns;
            copyTo.sectionLayers = sectionLayers;
            // Each cell pattern is copied into a fresh object, so the two loading patterns do not
            // share CellPattern instances. A null default pattern stays null.
            copyTo.cellPatterns = new CellPattern[cellPatterns.Length];
            for (int i = 0; i < cellPatterns.Length; i++)
            {
                if (cellPatterns[i] == null)
                    continue;
                copyTo.cellPatterns[i] = new CellPattern();
                cellPatterns[i].CopyTo(copyTo.cellPatterns[i]);
            }
        }


    }
}

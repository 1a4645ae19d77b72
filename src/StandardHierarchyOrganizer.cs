/*
 * Places chunk game objects into a nested scene hierarchy when they are added, and removes
 * grouping objects that become empty when chunks are removed. InitializeAdditional reads the
 * inspector options and builds delegates: naming functions for base cells and chunk parents, a
 * root lookup, and a parent lookup that runs a chain of child lookups from the outermost level to
 * the innermost. When every level is enabled, the nesting order is root, base cell, grid layer,
 * LOD, then chunk parent. AddChunkToHierarchy and RemoveChunkFromHierarchy only call the Add and
 * Remove delegates, so InitializeAdditional must run before either of them. Grouping objects are
 * taken from TransformHandler and handed back to it once they are emptied.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DynamicLoadingKit {
    [AddComponentMenu("Dynamic Loading Kit/Secondary Components/Standard Hierarchy Organizer")]
    public sealed class StandardHierarchyOrganizer : HierarchyOrganizer {
        /// <summary>
        /// Where the outermost grouping object comes from. With No_Root, the outermost enabled
        /// grouping level is looked up or created by name at scene level instead.
        /// </summary>
        internal enum RootOption {
            No_Root,
            Use_GameObject_With_World,
            Use_Other_GameObject
        }

        /// <summary>
        /// Controls the innermost grouping level, the parent named after the world cell and its LOD
        /// that chunks are placed under.
        /// </summary>
        internal enum ChunkGroupingOption {
            Group_All,
            Only_Group_If_Cell_Has_Multiple_Chunks,
            Dont_Group_Chunks
        }

        [SerializeField]
        [Tooltip( "No Root: Objects will not be grouped under a root parent game object.\n\nUse Game Object With World: Objects will be grouped under the game object that contains your World component.\n\nUse Other Game Object: The objects will be grouped under the game object assigned to the 'Root Game Object' field of this inspector." )]
        RootOption rootOption = RootOption.Use_GameObject_With_World;

        /// <summary>
        /// Read only when rootOption is Use_Other_GameObject; its transform then becomes root.
        /// </summary>
        [SerializeField]
        [Tooltip( "The root game object objects are grouped under when Root Option is set to 'Use Other Game Object'." )]
        GameObject rootGameObject = null;

        [SerializeField]
        [Tooltip( "Base Cells are the world cells from Grid Layer 1, which forms the base of your world. If enabled, objects will be grouped under an empty game object parent that represents the base cell that object resides within." )]
        bool groupObjectsFromSameBaseCell = false;

        [SerializeField]
        [Tooltip( "Whether objects from the same Grid Layer should be grouped together under a common parent game object representing the Grid Layer." )]
        bool groupObjectsFromSameLayer = false;

        [SerializeField]
        [Tooltip( "Whether objects from the same LOD should be grouped together under a common parent game object representing the LOD." )]
        bool groupObjectsFromSameLOD = false;

        [SerializeField]
        [Tooltip( "Group All: Chunks are grouped under a common parent representing the World Cell they belong to, regardless of whether that world cell has multiple chunks.\n\nOnly Group If Cell Has Multiple Chunks: Chunks are grouped under a common parent representing the World Cell only if that world cell has multiple chunks.\n\nDon't Group Chunks: Chunks are never grouped under a common parent representing the World Cell they belong to." )]
        ChunkGroupingOption chunkGrouping = ChunkGroupingOption.Group_All;

        [SerializeField]
        [Tooltip( "The naming convention to use for generating the names of both base cells (when Group Objects From Same Base Cell is enabled) and chunk parents (when Chunk Grouping is not set to 'Don't Group Chunks'. Only applies to 2D cells." )]
        NamingConvention cellNamingConvention2D = null;

        [SerializeField]
        [Tooltip( "The naming convention to use for generating the names of both base cells (when Group Objects From Same Base Cell is enabled) and chunk parents (when Chunk Grouping is not set to 'Don't Group Chunks'. Only applies to 3D cells." )]
        NamingConvention cellNamingConvention3D = null;

        /// <summary>
        /// Resolved naming conventions: the inspector ones when they pass validation, otherwise the
        /// defaults chosen in IdentifyNamingConventions.
        /// </summary>
        INamingConvention _cellNamingConvention2D;
        INamingConvention _cellNamingConvention3D;

        /// <summary>
        /// Names for layer and LOD grouping objects; grid layer 2 gives Grid_Layer_2 and level of
        /// detail 1 gives LOD_1.
        /// </summary>
        string layerFormat = "Grid_Layer_{0}";
        string lodFormat = "LOD_{0}";
        /// <summary>
        /// Composite formats built in SetupChunkParentNameGenerationFunction: the convention's
        /// format plus an LOD suffix whose placeholder index follows the cell index arguments.
        /// </summary>
        string chunkParentCellNameFormat2D;
        string chunkParentCellNameFormat3D;

        /// <summary>
        /// Fixed outermost transform shared by every chunk. It is null under No_Root, and
        /// DeParentRecursive stops climbing when it reaches this value.
        /// </summary>
        Transform root;

        /// <summary>
        /// Chosen in InitializeAdditional: either no-ops when there is nothing to group, or
        /// delegates that parent and de-parent through the lookups below.
        /// </summary>
        Action<GameObject, string, IWorldCell> Add;
        Action<GameObject> Remove;

        /// <summary>
        /// GetRoot yields the top of a chunk's chain and GetParent the transform the chunk is
        /// finally placed under; a null from either leaves the chunk's parent as it is.
        /// </summary>
        Func<string, IWorldCell, Transform> GetRoot;
        Func<string, IWorldCell, Transform> GetParent;
        Func<string, IWorldCell, string> GenerateChunkParentCellName;
        Func<Cell, string> GenerateBaseCellName;
        /// <summary>
        /// Child lookups run in order from outermost to innermost, each taking the previous level's
        /// transform. This stays null when no level lies below the root.
        /// </summary>
        Func<Transform, string, IWorldCell, Transform>[] GetChild;

        protected sealed override void InitializeAdditional() {
            // The root is resolved first because the no-grouping test below and every delegate
            // built afterwards depend on whether it is null.
            if ( rootOption == RootOption.Use_GameObject_With_World )
                root = World.gameObject.transform;
            else if ( rootOption == RootOption.Use_Other_GameObject )
                root = rootGameObject.transform;

            // With neither a root nor any grouping level there is nothing to do, so chunks keep
            // whatever parent they already have.
            if ( root == null && !groupObjectsFromSameBaseCell && !groupObjectsFromSameLayer && !groupObjectsFromSameLOD && chunkGrouping == ChunkGroupingOption.Dont_Group_Chunks ) {
                Add = ( GameObject cellObject, string LODGroupName, IWorldCell organizationalInfo ) => { };

                Remove = ( GameObject cellObject ) => { };
            } else {
                // A null parent, which the chunk-only root lookup returns for cells that are not
                // grouped, leaves the chunk where it is.
                Add = ( GameObject cellObject, string LODGroupName, IWorldCell organizationalInfo ) => {
                    Transform parent = GetParent( LODGroupName, organizationalInfo );

                    if ( parent != null )
                        cellObject.transform.parent = parent;
                };

                // Passing false keeps the chunk itself out of TransformHandler; only emptied
                // grouping objects above it are freed.
                Remove = ( GameObject cellObject ) => {
                    Transform transformOfCellObject = cellObject.transform;
                    DeParentRecursive( transformOfCellObject, transformOfCellObject.parent, false );
                };

                // IdentifyNamingConventions has to run before both setup methods, because they
                // read the resolved conventions.
                IdentifyNamingConventions();

                if ( groupObjectsFromSameBaseCell )
                    SetupBaseCellNameGenerationFunction();

                if ( chunkGrouping != ChunkGroupingOption.Dont_Group_Chunks )
                    SetupChunkParentNameGenerationFunction();

                // With a fixed root, every chain starts there. Otherwise the outermost enabled
                // level, looked up by name at scene level, acts as the root.
                if ( root != null )
                    GetRoot = ( string LODGroupName, IWorldCell organizationalInfo ) => root;
                else
                    GetRoot = ConstructRootRetrievalFunction();

                // Built last because ConstructParentRetrievalFunction drops its outermost step
                // when root is null and relies on GetRoot to supply that level. If a parent lookup
                // was already built, it is kept.
                if ( GetParent == null )
                    GetParent = ConstructParentRetrievalFunction();
            }
        }

        /// <summary>
        /// Detaches a transform, then climbs upward, freeing each grouping object that becomes
        /// childless until root is reached. Example with root null and the chain
        /// Base_Cell/LOD_1/chunk: removing the last chunk detaches it; LOD_1 now has no children,
        /// so it is detached and freed; then Base_Cell, whose parent is null, is freed and the
        /// climb stops because null equals root.
        /// </summary>
        void DeParentRecursive( Transform transformToDeParent, Transform parent, bool freeTransformAfterDeparent ) {
            if ( parent != null )
                transformToDeParent.parent = null;

            // The chunk itself arrives here with false, so only grouping objects are handed back
            // to TransformHandler.
            if ( freeTransformAfterDeparent )
                TransformHandler.AddObject( transformToDeParent );

            // The shared root is never detached or freed, even when it becomes empty.
            if ( parent == root )
                return;

            // Only an emptied parent is removed; a parent that still holds other chunks or groups
            // keeps its place.
            if ( parent.childCount == 0 )
                 DeParentRecursive( parent, parent.parent, true );
        }

        /// <summary>
        /// Falls back to the default conventions when none is assigned or the assigned one fails
        /// validation. The 3D variants pass true to validate and to fetch the 3D form.
        /// </summary>
        void IdentifyNamingConventions() {
            if ( cellNamingConvention2D != null && cellNamingConvention2D.ValidateNamingConvention() )
                _cellNamingConvention2D = cellNamingConvention2D.GetCorrectNamingConvention();

            if ( _cellNamingConvention2D == null )
                _cellNamingConvention2D = new Default2DNamingConvention();

            if ( cellNamingConvention3D != null && cellNamingConvention3D.ValidateNamingConvention( true ) )
                _cellNamingConvention3D = cellNamingConvention3D.GetCorrectNamingConvention( true );

            if ( _cellNamingConvention3D == null )
                _cellNamingConvention3D = new Default3DNamingConvention();
        }

        /// <summary>
        /// The world type of grid layer 1 (index 0) decides whether base cell names use the 3D or
        /// the 2D convention; only the base cell format receives the Base_Cell argument.
        /// </summary>
        void SetupBaseCellNameGenerationFunction() {
            if ( World[0].WorldGrid.WorldType == WorldType.Three_Dimensional ) {
                string baseCellFormat = _cellNamingConvention3D.GetStringFormatVersion( true, false, "Base_Cell" );

                // Conventions that number from 0 shift each endless-grid index down by one, so
                // column 1, row 3, layer 2 becomes 0, 2, 1; otherwise the indices are used
                // unchanged.
                if ( _cellNamingConvention3D.NumberingStartsAt0 ) {
                    GenerateBaseCellName = ( Cell baseCellEndlessGridCellIndex ) =>
                        string.Format( baseCellFormat, baseCellEndlessGridCellIndex.Column - 1, baseCellEndlessGridCellIndex.Row - 1, baseCellEndlessGridCellIndex.Layer - 1 );
                } else {
                    GenerateBaseCellName = ( Cell baseCellEndlessGridCellIndex ) =>
                        string.Format( baseCellFormat, baseCellEndlessGridCellIndex.Column, baseCellEndlessGridCellIndex.Row, baseCellEndlessGridCellIndex.Layer );
                }
            } else {
                string baseCellFormat = _cellNamingConvention2D.GetStringFormatVersion( false, false, "Base_Cell" );

                // The same shift as the 3D case, applied to column and row only.
                if ( _cellNamingConvention2D.NumberingStartsAt0 ) {
                    GenerateBaseCellName = ( Cell baseCellEndlessGridCellIndex ) =>
                        string.Format( baseCellFormat, baseCellEndlessGridCellIndex.Column - 1, baseCellEndlessGridCellIndex.Row - 1 );
                } else {
                    GenerateBaseCellName = ( Cell baseCellEndlessGridCellIndex ) =>
                        string.Format( baseCellFormat, baseCellEndlessGridCellIndex.Column, baseCellEndlessGridCellIndex.Row );
                }
            }
        }

        /// <summary>
        /// Builds chunk parent names: the convention format plus an LOD suffix, formatted with the
        /// LOD group name, the cell's indices and its level of detail.
        /// </summary>
        void SetupChunkParentNameGenerationFunction() {
            if ( World[0].WorldGrid.WorldType == WorldType.Three_Dimensional ) {
                chunkParentCellNameFormat3D = _cellNamingConvention3D.GetStringFormatVersion( true, false );
                // The suffix uses placeholder {4} because arguments 0 to 3 are the LOD group name,
                // column, row and layer; a cell at level of detail 0 ends in [LOD_0].
                chunkParentCellNameFormat3D += "[LOD_{4}]";

                if ( _cellNamingConvention3D.NumberingStartsAt0 ) {
                    GenerateChunkParentCellName = ( string LODGroupName, IWorldCell worldCellThatCellObjectBelongsTo ) => {
                        Cell endlessGridCellIndex = worldCellThatCellObjectBelongsTo.CellOnEndlessGrid;
                        return string.Format( chunkParentCellNameFormat3D, LODGroupName, endlessGridCellIndex.Column - 1, endlessGridCellIndex.Row - 1, endlessGridCellIndex.Layer - 1, worldCellThatCellObjectBelongsTo.LevelOfDetail );
                    };
                } else {
                    GenerateChunkParentCellName = ( string LODGroupName, IWorldCell worldCellThatCellObjectBelongsTo ) => {
                        Cell endlessGridCellIndex = worldCellThatCellObjectBelongsTo.CellOnEndlessGrid;
                        return string.Format( chunkParentCellNameFormat3D, LODGroupName, endlessGridCellIndex.Column, endlessGridCellIndex.Row, endlessGridCellIndex.Layer, worldCellThatCellObjectBelongsTo.LevelOfDetail );
                    };
                }
            } else {
                chunkParentCellNameFormat2D = _cellNamingConvention2D.GetStringFormatVersion( false, false );
                // In 2D there is no layer argument, so the level of detail is argument 3.
                chunkParentCellNameFormat2D += "[LOD_{3}]";

                // Only an XZ-plane world is checked for later grid layers that are 3D; when one
                // exists, the name function must choose a format for each cell.
                bool containsCellsOn3DGridLayers = false;

                if ( World[0].WorldGrid.WorldType == WorldType.Two_Dimensional_On_XZ_Axes ) {
                    // Starts at 1 because index 0 is the layer whose type was already read.
                    for ( int gridLayerIndex = 1; gridLayerIndex < World.GridLayers; gridLayerIndex++ ) {
                        if ( World[gridLayerIndex].WorldGrid.WorldType == WorldType.Three_Dimensional )
                            containsCellsOn3DGridLayers = true;
                    }
                }

                if ( !containsCellsOn3DGridLayers ) {
                    if ( _cellNamingConvention2D.NumberingStartsAt0 ) {
                        GenerateChunkParentCellName = ( string LODGroupName, IWorldCell worldCellThatCellObjectBelongsTo ) => {
                            Cell endlessGridCellIndex = worldCellThatCellObjectBelongsTo.CellOnEndlessGrid;
                            return string.Format( chunkParentCellNameFormat2D, LODGroupName, endlessGridCellIndex.Column - 1, endlessGridCellIndex.Row - 1, worldCellThatCellObjectBelongsTo.LevelOfDetail );
                        };
                    } else {
                        GenerateChunkParentCellName = ( string LODGroupName, IWorldCell worldCellThatCellObjectBelongsTo ) => {
                            Cell endlessGridCellIndex = worldCellThatCellObjectBelongsTo.CellOnEndlessGrid;
                            return string.Format( chunkParentCellNameFormat2D, LODGroupName, endlessGridCellIndex.Column, endlessGridCellIndex.Row, worldCellThatCellObjectBelongsTo.LevelOfDetail );
                        };
                    }
                } else {
                    // Mixed worlds need both formats, and each cell picks one through
                    // IsGridLayerCellObjectIsOn3D.
                    chunkParentCellNameFormat3D = _cellNamingConvention3D.GetStringFormatVersion( true, false );
                    chunkParentCellNameFormat3D += "[LOD_{4}]";

                    // The four branches cover each pairing of 0-based and 1-based numbering,
                    // applying the shift to each format independently.
                    if ( _cellNamingConvention2D.NumberingStartsAt0 ) {
                        if ( _cellNamingConvention3D.NumberingStartsAt0 ) {
                            GenerateChunkParentCellName = ( string LODGroupName, IWorldCell worldCellThatCellObjectBelongsTo ) => {
                                Cell endlessGridCellIndex = worldCellThatCellObjectBelongsTo.CellOnEndlessGrid;

                                if ( IsGridLayerCellObjectIsOn3D( worldCellThatCellObjectBelongsTo ) )
                                    return string.Format( chunkParentCellNameFormat3D, LODGroupName, endlessGridCellIndex.Column - 1, endlessGridCellIndex.Row - 1, endlessGridCellIndex.Layer - 1, worldCellThatCellObjectBelongsTo.LevelOfDetail );
                                else
                                    return string.Format( chunkParentCellNameFormat2D, LODGroupName, endlessGridCellIndex.Column - 1, endlessGridCellIndex.Row - 1, worldCellThatCellObjectBelongsTo.LevelOfDetail );
                            };
                        } else {
                            GenerateChunkParentCellName = ( string LODGroupName, IWorldCell worldCellThatCellObjectBelongsTo ) => {
                                Cell endlessGridCellIndex = worldCellThatCellObjectBelongsTo.CellOnEndlessGrid;

                                if ( IsGridLayerCellObjectIsOn3D( worldCellThatCellObjectBelongsTo ) )
                                    return string.Format( chunkParentCellNameFormat3D, LODGroupName, endlessGridCellIndex.Column, endlessGridCellIndex.Row, endlessGridCellIndex.Layer, worldCellThatCellObjectBelongsTo.LevelOfDetail );
                                else
                                    return string.Format( chunkParentCellNameFormat2D, LODGroupName, endlessGridCellIndex.Column - 1, endlessGridCellIndex.Row - 1, worldCellThatCellObjectBelongsTo.LevelOfDetail );
                            };
                        }
                    } else {
                        if ( _cellNamingConvention3D.NumberingStartsAt0 ) {
                            GenerateChunkParentCellName = ( string LODGroupName, IWorldCell worldCellThatCellObjectBelongsTo ) => {
                                Cell endlessGridCellIndex = worldCellThatCellObjectBelongsTo.CellOnEndlessGrid;

                                if ( IsGridLayerCellObjectIsOn3D( worldCellThatCellObjectBelongsTo ) )
                                    return string.Format( chunkParentCellNameFormat3D, LODGroupName, endlessGridCellIndex.Column - 1, endlessGridCellIndex.Row - 1, endlessGridCellIndex.Layer - 1, worldCellThatCellObjectBelongsTo.LevelOfDetail );
                                else
                                    return string.Format( chunkParentCellNameFormat2D, LODGroupName, endlessGridCellIndex.Column, endlessGridCellIndex.Row, worldCellThatCellObjectBelongsTo.LevelOfDetail );
                            };
                        } else {
                            GenerateChunkParentCellName = ( string LODGroupName, IWorldCell worldCellThatCellObjectBelongsTo ) => {
                                Cell endlessGridCellIndex = worldCellThatCellObjectBelongsTo.CellOnEndlessGrid;

                                if ( IsGridLayerCellObjectIsOn3D( worldCellThatCellObjectBelongsTo ) )
                                    return string.Format( chunkParentCellNameFormat3D, LODGroupName, endlessGridCellIndex.Column, endlessGridCellIndex.Row, endlessGridCellIndex.Layer, worldCellThatCellObjectBelongsTo.LevelOfDetail );
                                else
                                    return string.Format( chunkParentCellNameFormat2D, LODGroupName, endlessGridCellIndex.Column, endlessGridCellIndex.Row, worldCellThatCellObjectBelongsTo.LevelOfDetail );
                            };
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used only when root is null. It returns a lookup for the outermost enabled level, in the
        /// priority base cell, grid layer, LOD, then chunk parent. This matches the step that
        /// ConstructParentRetrievalFunction removes from its chain.
        /// </summary>
        Func<string, IWorldCell, Transform> ConstructRootRetrievalFunction() {
            if ( groupObjectsFromSameBaseCell ) {
                return ( string LODGroupName, IWorldCell worldCellThatCellObjectBelongsTo ) => {
                    Transform baseCellTransform = null;
                    string baseCellName = GenerateBaseCellName( worldCellThatCellObjectBelongsTo.BaseCellThisCellResidesIn );

                    // The leading slash limits GameObject.Find to objects at the top of the scene
                    // hierarchy, so a same-named object nested elsewhere is not reused.
                    GameObject baseCellGameObject = GameObject.Find( "/" + baseCellName );

                    if ( baseCellGameObject != null )
                        baseCellTransform = baseCellGameObject.transform;
                    else {
                        // When no object exists yet, a transform is taken from TransformHandler
                        // and named so that the next lookup for this base cell finds it.
                        baseCellTransform = TransformHandler.GetObject();
                        baseCellTransform.name = baseCellName;
                    }

                    return baseCellTransform;
                };
            } else if ( groupObjectsFromSameLayer ) {
                return ( string LODGroupName, IWorldCell worldCellThatCellObjectBelongsTo ) => {
                    Transform gridLayerTransform = null;
                    string layerName = string.Format( layerFormat, worldCellThatCellObjectBelongsTo.GridLayer );

                    // Searched by bare name, so an active object with this name anywhere in the
                    // scene can match.
                    GameObject gridLayerGameObject = GameObject.Find( layerName );

                    if ( gridLayerGameObject != null )
                        gridLayerTransform = gridLayerGameObject.transform;
                    else {
                        gridLayerTransform = TransformHandler.GetObject();
                        gridLayerTransform.name = layerName;
                    }

                    return gridLayerTransform;
                };
            } else if ( groupObjectsFromSameLOD ) {
                return ( string LODGroupName, IWorldCell worldCellThatCellObjectBelongsTo ) => {
                    Transform LODTransform = null;
                    string LODName = string.Format( lodFormat, worldCellThatCellObjectBelongsTo.LevelOfDetail );

                    // Looked up the same way as grid layers: by bare name, created and named from
                    // TransformHandler when missing.
                    GameObject LODGameObject = GameObject.Find( LODName );

                    if ( LODGameObject != null )
                        LODTransform = LODGameObject.transform;
                    else {
                        LODTransform = TransformHandler.GetObject();
                        LODTransform.name = LODName;
                    }

                    return LODTransform;
                };
            } else if ( chunkGrouping != ChunkGroupingOption.Dont_Group_Chunks ) {
                if ( chunkGrouping == ChunkGroupingOption.Group_All ) {
                    return ( string LODGroupName, IWorldCell worldCellThatCellObjectBelongsTo ) => {
                        // A cell whose LOD does not use chunking gets no parent, so Add leaves its
                        // chunk's parent as it is.
                        if ( !DoesLODCellObjectIsPartOfUtilizeChunking( worldCellThatCellObjectBelongsTo ) )
                            return null;
                        else {
                            Transform chunkParentTransform = null;
                            string cellParentName = GenerateChunkParentCellName( LODGroupName, worldCellThatCellObjectBelongsTo );

                            // Chunk parent names include both the LOD group name and the level of
                            // detail, so the same cell at two LODs gets two separate parents.
                            GameObject chunkParentGameObject = GameObject.Find( cellParentName );

                            if ( chunkParentGameObject != null )
                                chunkParentTransform = chunkParentGameObject.transform;
                            else {
                                chunkParentTransform = TransformHandler.GetObject();
                                chunkParentTransform.name = cellParentName;
                            }

                            return chunkParentTransform;
                        }
                    };
                } else {
                    return ( string LODGroupName, IWorldCell worldCellThatCellObjectBelongsTo ) => {
                        // Cells with a single chunk are skipped here too, returning null so that
                        // the chunk is not grouped.
                        if ( !DoesLODCellObjectIsPartOfUtilizeChunking( worldCellThatCellObjectBelongsTo ) || !worldCellThatCellObjectBelongsTo.DoesCellHaveMultipleChunks )
                            return null;
                        else {
                            Transform chunkParentTransform = null;
                            string cellParentName = GenerateChunkParentCellName( LODGroupName, worldCellThatCellObjectBelongsTo );

                            GameObject chunkParentGameObject = GameObject.Find( cellParentName );

                            if ( chunkParentGameObject != null )
                                chunkParentTransform = chunkParentGameObject.transform;
                            else {
                                chunkParentTransform = TransformHandler.GetObject();
                                chunkParentTransform.name = cellParentName;
                            }

                            return chunkParentTransform;
                        }
                    };
                }
            } else
                return ( string LODGroupName, IWorldCell organizationalInfo ) => null;
        }

        /// <summary>
        /// Finds a direct child of parent by name, or creates one from TransformHandler. The Find
        /// call is skipped when parent has no children, since it could not match.
        /// </summary>
        Transform GetOrCreateChild( Transform parent, string childName ) {
            Transform childTransform = null;

            if ( parent.childCount > 0 )
                childTransform = parent.Find( childName );

            if ( childTransform == null ) {
                childTransform = TransformHandler.GetObject();
                // Once parented and named, the new child is found by later lookups under the same
                // parent instead of being created again.
                childTransform.parent = parent;
                childTransform.name = childName;
            }

            return childTransform;
        }

        /// <summary>
        /// Builds the parent lookup. Steps are collected innermost first (chunk parent, LOD, grid
        /// layer, base cell); the outermost step is dropped when root is null, because GetRoot
        /// already supplies that level; the remaining steps are reversed into GetChild.
        /// </summary>
        Func<string, IWorldCell, Transform> ConstructParentRetrievalFunction() {
            List<Func<Transform, string, IWorldCell, Transform>> GetChildToConstructFunctionChain = new List<Func<Transform, string, IWorldCell, Transform>>();

            if ( chunkGrouping == ChunkGroupingOption.Group_All ) {
                // When the cell's LOD does not use chunking, the step passes its parent through
                // unchanged, so the chunk sits directly under the next level up.
                GetChildToConstructFunctionChain.Add( ( Transform parent, string LODGroupName, IWorldCell worldCellThatCellObjectBelongsTo ) => {
                    if ( !DoesLODCellObjectIsPartOfUtilizeChunking( worldCellThatCellObjectBelongsTo ) )
                        return parent;
                    else {
                        string cellChildName = GenerateChunkParentCellName( LODGroupName, worldCellThatCellObjectBelongsTo );
                        return GetOrCreateChild( parent, cellChildName );
                    }
                } );
            } else if ( chunkGrouping == ChunkGroupingOption.Only_Group_If_Cell_Has_Multiple_Chunks ) {
                GetChildToConstructFunctionChain.Add( ( Transform parent, string LODGroupName, IWorldCell worldCellThatCellObjectBelongsTo ) => {
                    if ( !DoesLODCellObjectIsPartOfUtilizeChunking( worldCellThatCellObjectBelongsTo ) || !worldCellThatCellObjectBelongsTo.DoesCellHaveMultipleChunks )
                        return parent;
                    else {
                        string cellChildName = GenerateChunkParentCellName( LODGroupName, worldCellThatCellObjectBelongsTo );
                        return GetOrCreateChild( parent, cellChildName );
                    }
                } );
            }

            if ( groupObjectsFromSameLOD ) {
                GetChildToConstructFunctionChain.Add( ( Transform parent, string LODGroupName, IWorldCell worldCellThatCellObjectBelongsTo ) => {
                    string LODName = string.Format( lodFormat, worldCellThatCellObjectBelongsTo.LevelOfDetail );
                    return GetOrCreateChild( parent, LODName );
                } );
            }

            if ( groupObjectsFromSameLayer ) {
                GetChildToConstructFunctionChain.Add( ( Transform parent, string LODGroupName, IWorldCell worldCellThatCellObjectBelongsTo ) => {
                    string gridLayerName = string.Format( layerFormat, worldCellThatCellObjectBelongsTo.GridLayer );
                    return GetOrCreateChild( parent, gridLayerName );
                } );
            }

            if ( groupObjectsFromSameBaseCell ) {
                GetChildToConstructFunctionChain.Add( ( Transform parent, string LODGroupName, IWorldCell worldCellThatCellObjectBelongsTo ) => {
                    string baseCellName = GenerateBaseCellName( worldCellThatCellObjectBelongsTo.BaseCellThisCellResidesIn );
                    return GetOrCreateChild( parent, baseCellName );
                } );
            }

            // With root null, InitializeAdditional reaches this point only when at least one level
            // is enabled, so there is always an element to remove here.
            if ( root == null )
                GetChildToConstructFunctionChain.RemoveAt( GetChildToConstructFunctionChain.Count - 1 );

            if ( GetChildToConstructFunctionChain.Count > 0 ) {
                // Reversing puts the outermost step first. Example with a fixed root, base cell
                // and LOD grouping, and Group_All: collected as chunk, LOD, base cell and run as
                // base cell, LOD, chunk, giving root/base cell/LOD_1/chunk parent.
                if ( GetChildToConstructFunctionChain.Count > 1 )
                    GetChildToConstructFunctionChain.Reverse();

                GetChild = GetChildToConstructFunctionChain.ToArray();
            }

            // Each call starts at GetRoot and feeds each step's result into the next step. A null
            // root means the chunk is not grouped at all.
            return ( string LODGroupName, IWorldCell worldCellThatCellObjectBelongsTo ) => {
                Transform currentParent = GetRoot( LODGroupName, worldCellThatCellObjectBelongsTo );

                if ( currentParent == null )
                    return null;
                else {
                    if ( GetChild == null )
                        return currentParent;
                    else {
                        Transform parent = currentParent;

                        for ( int getParentDelegateIndex = 0; getParentDelegateIndex < GetChild.Length; getParentDelegateIndex++ )
                            parent = GetChild[getParentDelegateIndex]( parent, LODGroupName, worldCellThatCellObjectBelongsTo );

                        return parent;
                    }
                }
            };
        }

        /// <summary>
        /// The LOD group name comes from GetLODGroupName and becomes the first format argument of
        /// chunk parent names.
        /// </summary>
        public sealed override void AddChunkToHierarchy( GameObject chunk, IWorldCell worldCellChunkBelongsTo ) {
            Add( chunk, GetLODGroupName( worldCellChunkBelongsTo ), worldCellChunkBelongsTo );
        }

        /// <summary>
        /// The world cell is not needed, because removal works only from the chunk's current
        /// parents.
        /// </summary>
        public sealed override void RemoveChunkFromHierarchy( GameObject chunk, IWorldCell worldCellChunkBelongsTo ) {
            Remove( chunk );
        }
    }
}

/*
 * Serializable settings for one grid layer, grouped into scene manager, editor and quick method
 * regions. Unity stores every field marked SerializeField with the owning object, including the
 * two private editor toggles. ignoreNamesFromPersistentData and groupNames have no attribute and
 * are not public, so Unity's serializer skips them and they stay null until code assigns them.
 */
using System;
using UnityEngine;
using DynamicLoadingKit;

namespace DynamicLoadingKit
{
	[Serializable]
	internal class GridLayerState
	{
		#region Scene Manager Settings
		
		[SerializeField]internal int gridLayerID;
		
		[SerializeField]internal CellListener[] cellListeners;
		
		[SerializeField]internal int terrainGroupingID;
		
		[SerializeField]internal int goLayer;
		
		[SerializeField]internal LODOverride[] lodOverrides;
		
		[SerializeField]internal WorldGridBase worldGrid = null;
		
		[SerializeField]internal CellVisualTransitionController cellVisualTransitionController = null;
		
		#endregion
	
		#region Editor Settings
		
		[SerializeField]bool showInEditor            = true;
		[SerializeField]bool showCellListeners       = true;
		
		#endregion

		#region Quick Method Settings
		
		/// <summary>
		/// These initializers only apply to new instances, because values already serialized on an
		/// object replace them when it loads.
		/// </summary>
		[SerializeField]internal int maxChunkActivationsPerFrame      = 10;
		[SerializeField]internal bool overrideWorldActivationSettings = false;
		[SerializeField]internal bool overrideTerrainSettings         = false;
		[SerializeField]internal bool autoActivateChunksWhenAddingCells = true;
		[SerializeField]internal bool setTerrainNeighbors             = false;
		[SerializeField]internal bool overrideGOLayer                 = false;
		[SerializeField]internal bool setChildGOLayers                = true;
		[SerializeField]internal bool overrideGOTag                   = false;
		[SerializeField]internal bool setChildGOTags                  = false;
		
		[SerializeField]internal PrimaryCellObjectSubController primaryCellObjectSubController = null;
		
		/// <summary>
		/// "Untagged" is Unity's built-in default tag, so unless this is changed no custom tag is
		/// applied.
		/// </summary>
		[SerializeField]internal string goTag = "Untagged";
	
		internal bool[] ignoreNamesFromPersistentData;
		internal string[] groupNames;
		#endregion
	}
}

/*
 * Holds per-level settings as internal fields with defaults and no logic of its own.
 * [Serializable] on the class and [SerializeField] on each field let Unity save the values
 * wherever an instance sits in a serialized field. Boolean flags are stored beside the values they
 * group.
 */
using System;
using UnityEngine;

namespace DynamicLoadingKit
{
	[Serializable]
	class LODOverride
	{  
		[SerializeField] 
		internal int lod = 1;

		[SerializeField] 
		internal int maxChunkActivationsPerFrame = 10;
		
		
		[SerializeField] 
		internal bool overrideActivationSettings = false;
		
		[SerializeField] 
		internal bool autoActivateChunksWhenAddingCells = true;

		[SerializeField] 
		internal bool overrideTerrainSettings = true;

		[SerializeField] 
		internal bool setTerrainNeighbors = true;
		
		[SerializeField] 
		internal int terrainGroupingID;

		[SerializeField] 
		internal bool overrideGOLayer = false;
		
		[SerializeField] 
		internal bool setChildGOLayers = true;

		[SerializeField] 
		internal int goLayer;

		[SerializeField] 
		internal bool overrideGOTag = false;
		
		[SerializeField] 
		internal bool setChildGOTags = false;

		[SerializeField] 
		internal string goTag = "Untagged";

		/// <summary>
		/// Starts null, so readers must allow an unassigned sub-controller.
		/// </summary>
		[SerializeField] 
		internal PrimaryCellObjectSubController primaryCellObjectSubController = null;
	}
}

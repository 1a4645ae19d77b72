/*
 * Callbacks for world cells added or removed in batches. Flags choose whether each notification
 * comes before or after the cells are activated or deactivated, and whether LOD transitions are
 * ignored.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DynamicLoadingKit
{
	internal interface ICellListener
	{
		bool IgnoreLODTransitions{get;}
	
		bool InvokeOnCellsAddedMethodBeforeCellsAreActivated	{get;}
	
		bool InvokeOnCellsAddedMethodAfterCellsAreActivated		{get;}
	
		bool InvokeOnCellsRemovedMethodBeforeCellsAreDeactivated{get;}
	
		bool InvokeOnCellsRemovedMethodAfterCellsAreDeactivated	{get;}
	
		/// <summary>
		/// Returns an enumerator of YieldInstruction, so handling can run as a coroutine.
		/// batchNumber and totalBatchesToExpect place this call among the batches.
		/// </summary>
		IEnumerator<YieldInstruction> OnCellsRemoved(ReadOnlyList<WorldCell> cells, bool areCellsActive, int batchNumber, int totalBatchesToExpect);
		
		IEnumerator<YieldInstruction> OnCellsAdded(ReadOnlyList<WorldCell> cells, bool areCellsActive, int batchNumber, int totalBatchesToExpect);
		
		/// <summary>
		/// Plain-method counterpart of OnCellsAdded that returns nothing to iterate.
		/// </summary>
		void OnCellsAddedInSingleFrame(ReadOnlyList<WorldCell> cells, bool areCellsActive, int batchNumber, int totalBatchesToExpect);
	}
}

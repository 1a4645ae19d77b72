/*
 * Receives world lifecycle events: destruction, changes of origin cells, and the end of a world
 * reset. A reset is reported either by a one-call fast method or by a slow coroutine. Both pass
 * the shift amount, the new origin cells and the endless grid index adjustments, and
 * UseFastOnWorldResetMethod says which one the user wants.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DynamicLoadingKit
{
	public interface IWorldUser
	{
		bool UseFastOnWorldResetMethod{get;}						
		void OnWorldDestroyed();
		bool IsReadyForWorldReset();
		void OnOriginCellsChanged(ReadOnlyArray<Cell> newOriginCells);
		void OnWorldResetCompleteFast(Vector3 shiftAmount, ReadOnlyArray<Cell> newOriginCells, ReadOnlyArray<Cell> endlessGridIndexAdjustments);
		IEnumerator<YieldInstruction> OnWorldResetCompleteSlow(Vector3 shiftAmount, ReadOnlyArray<Cell> newOriginCells, ReadOnlyArray<Cell> endlessGridIndexAdjustments);
	}
}

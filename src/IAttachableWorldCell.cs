/*
 * Extends IWorldCell so a cell can attach a cell object for each chunk index and return it again.
 */
using UnityEngine;

namespace DynamicLoadingKit
{
	public interface IAttachableWorldCell : IWorldCell
	{
		Vector3 CellObjectPosition{get;}
	
		void AttachCellObjectToCell(GameObject cellObject, CellObjectPositioned objectPositionedCorrectlyAlready, int chunkIndex);
		
		GameObject GetCellObjectBelongingToCell(int chunkIndex);
	}
}

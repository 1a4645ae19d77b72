/*
 * Extends IWorldCell so a cell can remove the cell object for a chunk index and return it.
 */
using UnityEngine;

namespace DynamicLoadingKit
{
	public interface IDetachableWorldCell : IWorldCell
	{
		GameObject DetachCellObjectFromCell(int chunkIndex);
	}
}

/*
 * Derives a Vector3 offset from a CellDimensions value.
 */
using UnityEngine;

namespace DynamicLoadingKit
{
	internal interface IOffsetCalculator
	{
		Vector3 CalculateOffset(CellDimensions cellDimensions);
	}
}

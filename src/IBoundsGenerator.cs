/*
 * Computes the Bounds of a given WorldCell.
 */
using UnityEngine;

namespace DynamicLoadingKit
{
	internal interface IBoundsGenerator
	{
		Bounds GenerateBounds(WorldCell worldCell);
	}
}

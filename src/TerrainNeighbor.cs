/*
 * Terrain neighbor sides, numbered 0 to 3 in the order left, top, right, bottom.
 */
namespace DynamicLoadingKit
{
	public enum TerrainNeighbor
	{
		Left  = 0,
		Top   = 1,
		Right = 2,
		Bottom= 3
	}
}

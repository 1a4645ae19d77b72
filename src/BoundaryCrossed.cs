/*
 * Names the side of a boundary that was crossed, and None is zero, so it is the default value.
 */
namespace DynamicLoadingKit
{
	public enum BoundaryCrossed
	{
		None = 0,
		West = 1,
		East = 2,
		North = 3,
		South = 4,
		Top = 5,
		Bottom = 6		
	}
}

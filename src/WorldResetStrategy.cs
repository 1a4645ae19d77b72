/*
 * Two world reset strategies: shift the existing world or duplicate it.
 */
namespace DynamicLoadingKit
{
	public enum WorldResetStrategy
	{
		ShiftWorld,
		DuplicateWorld
	}
}

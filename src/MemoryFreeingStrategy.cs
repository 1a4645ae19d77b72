/*
 * When memory is freed: never, after each chunk, after each cell, or after all cells.
 */
namespace DynamicLoadingKit
{
	public enum MemoryFreeingStrategy
	{
		DontFreeMemory, FreeAfterEachChunk, FreeAfterEachCell, FreeAfterAllCells
	}
}

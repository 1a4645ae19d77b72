/*
 * Looks up, by Cell, a FixedSizeMultiChunkPool of reference-type objects.
 */
namespace DynamicLoadingKit
{
	internal interface IGridPool<T> where T : class
	{
		FixedSizeMultiChunkPool<T> this[Cell cell]{get;}
	}
}

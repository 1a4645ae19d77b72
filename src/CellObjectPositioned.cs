/*
 * Three-valued answer, No, Maybe or Yes, to whether a cell object is already positioned correctly.
 */
namespace DynamicLoadingKit
{
	public enum CellObjectPositioned
	{
		No, Maybe, Yes
	}
}

/*
 * Chooses an axis indexer for an array. A single element or a uniform array becomes a
 * ConstantValueAxisBasedIndexer holding array[0]; anything else becomes a
 * FullArrayAxisBasedIndexer that wraps with the axis cell count. The float and int overloads
 * follow the same rule.
 */
namespace DynamicLoadingKit
{
    internal static class AxisBasedIndexerCreator
    {
        public static AxisBasedIndexer<float> CreateIndexerFor(float[] array, int cellsOnAxis)
        {
            if (array.Length == 1 || ArrayExtensions.AreAllValuesTheSame(array)) return new ConstantValueAxisBasedIndexer<float>(array[0]);
            else return new FullArrayAxisBasedIndexer<float>(array, cellsOnAxis);
        }

        public static AxisBasedIndexer<int> CreateIndexer(int[] array, int cellsOnAxis)
        {
            if (array.Length == 1 || ArrayExtensions.AreAllValuesTheSame(array)) return new ConstantValueAxisBasedIndexer<int>(array[0]);
            else return new FullArrayAxisBasedIndexer<int>(array, cellsOnAxis);
        }
    }
}

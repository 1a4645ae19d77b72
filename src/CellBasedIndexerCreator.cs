/*
 * Builds the cell indexer for a per-cell value array. When the array has one element or
 * ArrayExtensions.AreAllValuesTheSame reports true, ConstantValueIndexer returns array[0] for
 * every lookup, so no grid dimensions are needed. Otherwise FullArrayIndexer2D or
 * FullArrayIndexer3D receives the array with its rows, columns and layers, which it uses to wrap
 * and flatten coordinates. The float and int overloads apply the same test, and the caller picks
 * 2D or 3D by the dimensions it passes.
 */
namespace DynamicLoadingKit
{
    internal static class CellBasedIndexerCreator
    {
        public static CellBasedIndexer<float> CreateIndexerFor2DArray(float[] array, int rows, int columns)
        {
            if (array.Length == 1 || ArrayExtensions.AreAllValuesTheSame(array)) return new ConstantValueIndexer<float>(array[0]);
            else return new FullArrayIndexer2D<float>(array, rows, columns);
        }

        public static CellBasedIndexer<float> CreateIndexerFor3DArray(float[] array, int rows, int columns, int layers)
        {
            if (array.Length == 1 || ArrayExtensions.AreAllValuesTheSame(array)) return new ConstantValueIndexer<float>(array[0]);
            else return new FullArrayIndexer3D<float>(array, rows, columns, layers);
        }

        public static CellBasedIndexer<int> CreateIndexerFor2DArray(int[] array, int rows, int columns)
        {
            if (array.Length == 1 || ArrayExtensions.AreAllValuesTheSame(array)) return new ConstantValueIndexer<int>(array[0]);
            else return new FullArrayIndexer2D<int>(array, rows, columns);
        }

        public static CellBasedIndexer<int> CreateIndexerFor3DArray(int[] array, int rows, int columns, int layers)
        {
            if (array.Length == 1 || ArrayExtensions.AreAllValuesTheSame(array)) return new ConstantValueIndexer<int>(array[0]);
            else return new FullArrayIndexer3D<int>(array, rows, columns, layers);
        }
    }
}

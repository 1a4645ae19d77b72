/*
 * Abstract per-axis lookup of a T, addressed by an endless-grid or a world-grid axis value.
 */
namespace DynamicLoadingKit {
    internal abstract class AxisBasedIndexer<T>
    {
        public abstract T GetValueByAxisValueOnEndlessGrid(int axisValueOnEndlessGrid);
        public abstract T GetValueByAxisValueOnWorldGrid(int axisValueOnWorldGrid);
    }
}

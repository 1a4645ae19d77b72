/*
 * Axis indexer that returns the one value given to its constructor for every endless-grid or
 * world-grid axis value, without reading the argument.
 */
namespace DynamicLoadingKit {
    internal class ConstantValueAxisBasedIndexer<T> : AxisBasedIndexer<T> {
        private T value;

        public ConstantValueAxisBasedIndexer(T value) {
            this.value = value;
        }

        public sealed override T GetValueByAxisValueOnEndlessGrid(int axisValueOnEndlessGrid) {
            return value;
        }

        public sealed override T GetValueByAxisValueOnWorldGrid(int axisValueOnWorldGrid) {
            return value;
        }
    }
}

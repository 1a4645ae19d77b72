/*
 * Cell indexer that returns the single value given at construction for any endless-grid cell,
 * world-grid cell or array index, so neither bounds nor wrapping apply.
 */
namespace DynamicLoadingKit {
    internal class ConstantValueIndexer<T> : CellBasedIndexer<T> {
        private T value;

        public ConstantValueIndexer(T value) {
            this.value = value;
        }

        public sealed override T GetValueByCellOnEndlessGrid(Cell cellOnEndlessGrid) {
            return value;
        }

        public sealed override T GetValueByCellOnWorldGrid(Cell cellOnWorldGrid) {
            return value;
        }

        public sealed override T GetValueByArrayIndex(int arrayIndex) {
            return value;
        }
    }
}

/*
 * Abstract lookup of a T for a cell, addressed by endless-grid cell, world-grid cell or flat array
 * index.
 */
namespace DynamicLoadingKit
{
    internal abstract class CellBasedIndexer<T> {
        public abstract T GetValueByCellOnEndlessGrid(Cell cellOnEndlessGrid);
        public abstract T GetValueByCellOnWorldGrid(Cell cellOnWorldGrid);
        public abstract T GetValueByArrayIndex(int arrayIndex);
    }
}

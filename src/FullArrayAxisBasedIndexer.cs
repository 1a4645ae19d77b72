/*
 * Looks up per-position values along one axis from a full array. World-grid values index the array
 * directly, while endless-grid values are first wrapped into the range 0 to cellsOnAxis - 1.
 */
using System;

namespace DynamicLoadingKit
{
    internal class FullArrayAxisBasedIndexer<T> : AxisBasedIndexer<T>
    {
        private T[] fullArray;
        private int cellsOnAxis;
        
        public FullArrayAxisBasedIndexer(T[] arr, int cellsOnAxis)
        {
            this.fullArray = arr;
            this.cellsOnAxis = cellsOnAxis;
        }

        public sealed override T GetValueByAxisValueOnEndlessGrid(int axisValueOnEndlessGrid)
        {
            return fullArray[EndlessToWorldIndex(axisValueOnEndlessGrid)];
        }

        public sealed override T GetValueByAxisValueOnWorldGrid(int axisValueOnWorldGrid)
        {
            return fullArray[axisValueOnWorldGrid];
        }

        /// <summary>
        /// Adding |v*n| to v makes the sum non-negative before the modulo, so negative values wrap
        /// around: with n = 4, -1 gives (4 - 1) % 4 = 3 and 6 gives 30 % 4 = 2.
        /// </summary>
        private int EndlessToWorldIndex(int axisValueOnEndlessGrid)
        {
            return (Math.Abs(axisValueOnEndlessGrid * cellsOnAxis) + axisValueOnEndlessGrid) % cellsOnAxis;
        }
    }
}

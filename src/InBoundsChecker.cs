namespace DynamicLoadingKit
{
    /// <summary>
    /// Tells whether a zero-based cell lies on the world grid. An endless axis repeats forever,
    /// so any index on it is in bounds; on a bounded axis the index must be at least 0 and less
    /// than the axis' cell count.
    /// </summary>
    internal abstract class InBoundsChecker
    {
        #region Methods
        /// <param name="cell"> A zero-based cell on the endless grid. </param>
        internal abstract bool IsCellInBounds(Cell cell);

        /// <summary>
        /// With 4 rows and a bounded axis, rows 0 to 3 are in bounds and -1 and 4 are not.
        /// </summary>
        protected static bool IsIndexInBounds(int index_ZeroBased, int cellsOnAxis, bool isAxisEndless)
        {
            return isAxisEndless || (index_ZeroBased >= 0 && index_ZeroBased < cellsOnAxis);
        }
        #endregion
    }
}

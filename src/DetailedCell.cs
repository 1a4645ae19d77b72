namespace DynamicLoadingKit
{
    /// <summary>
    /// A zero-based cell from a loading pattern, together with the grid layer it is on and the
    /// zero-based level of detail the pattern gives it.
    /// </summary>
    internal struct DetailedCell
    {
        #region Fields
        internal Cell cell;
        internal int gridLayerIndex;
        internal int lod;
        #endregion

        #region Constructors
        internal DetailedCell(Cell cell, int gridLayerIndex, int lod)
        {
            this.cell = cell;
            this.gridLayerIndex = gridLayerIndex;
            this.lod = lod;
        }
        #endregion
    }
}

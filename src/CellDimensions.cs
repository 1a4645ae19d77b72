namespace DynamicLoadingKit
{
    /// <summary>
    /// The size of one world grid cell. Width runs along x; length runs along z on 3D and 2D XZ
    /// grids and along y on 2D XY grids; height runs along y and is only used by 3D grids.
    /// <para>A value type, so assigning it to another cell copies the sizes.</para>
    /// </summary>
    public struct CellDimensions
    {
        #region Fields
        public float width;
        public float length;
        public float height;
        #endregion
    }
}

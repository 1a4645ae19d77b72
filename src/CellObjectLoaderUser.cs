namespace DynamicLoadingKit
{
    /// <summary>
    /// One registration with a <see cref="CellObjectLoader"/>: the state a loader keeps for a
    /// single LOD group. Loaders derive from this to add their own per-group state and create
    /// their users in <see cref="CellObjectLoader.CreateNewUser"/>.
    /// </summary>
    public abstract class CellObjectLoaderUser
    {
        #region Properties
        /// <summary>
        /// Builds the names of the group's cell objects (for example scene names). It combines
        /// the group name with the LOD's naming convention, the dimensionality of the LOD's world
        /// grid and whether the LOD splits its cells into chunks. Call
        /// <see cref="ICellString.MatchStringToCell"/> with a 1-based world grid cell and 1-based
        /// chunk index, then read <see cref="ICellString.String"/>.
        /// </summary>
        public ICellString CellString
        {
            get;
            private set;
        }
        #endregion

        #region Constructor
        /// <param name="LODGroup">The LOD group this user loads cell objects for. Its
        /// <see cref="GridLODDetails"/> must already be initialised with its world grid.</param>
        protected CellObjectLoaderUser(ILODGroup LODGroup)
        {
            GridLODDetails gridLODDetails = LODGroup.GridLODDetails;

            // The group name is taken from the LOD group rather than the LOD details, as the group
            // name of an LOD can be changed at run time (the LOD is then registered again).
            CellString = new CellString(LODGroup.GroupName, gridLODDetails.NamingConvention,
                gridLODDetails.WorldGrid.IsWorldGrid3D, gridLODDetails.UtilizesCellChunking);
        }
        #endregion
    }
}

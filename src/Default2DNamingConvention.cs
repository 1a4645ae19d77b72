namespace DynamicLoadingKit
{
    /// <summary>
    /// The naming convention used for two-dimensional cells when none (or no fitting one) is
    /// assigned: group, column and row, plus the chunk for chunked cells, joined by underscores
    /// and numbered from 1. Column 3, row 5 of the group Terrain is "Terrain_3_5", and its second
    /// chunk "Terrain_3_5_2".
    /// </summary>
    internal sealed class Default2DNamingConvention : INamingConvention
    {
        #region Constants
        internal const string FORMAT = "%g_%x_%y";
        internal const string CHUNKED_FORMAT = "%g_%x_%y_%c";
        #endregion

        #region Fields
        private readonly string format;
        #endregion

        #region Constructors
        /// <param name="usesChunking"> Whether the cells named are split into chunks. </param>
        internal Default2DNamingConvention(bool usesChunking = false)
        {
            format = usesChunking ? CHUNKED_FORMAT : FORMAT;
        }
        #endregion

        #region Properties
        public string Format
        {
            get { return format; }
        }

        /// <summary>
        /// The default numbers cells from 1, as the public, one-based cell indices do.
        /// </summary>
        public bool NumberingStartsAt0
        {
            get { return false; }
        }
        #endregion
    }
}

using System;
using UnityEngine;

namespace DynamicLoadingKit
{
    /// <summary>
    /// A user-defined naming convention, serialized with the object that holds it (a level of
    /// detail, a hierarchy organizer). The format is the name with placeholders: %g for the group
    /// (base) name, %x for the column, %y for the row, %z for the layer and %c for the chunk.
    /// For example "%g_%x_%y" names column 3, row 5 of the group Terrain "Terrain_3_5".
    /// <para>A convention fits a kind of cell when it has %x and %y, has %z exactly when the cells
    /// are three-dimensional and %c exactly when they are split into chunks. Any other text is
    /// copied into the name as it is.</para>
    /// </summary>
    [Serializable]
    public class NamingConvention : INamingConvention
    {
        #region Fields
        [SerializeField]
        internal string format;

        /// <summary>
        /// When set, the first row, column, layer and chunk are written as 0; otherwise as 1.
        /// </summary>
        [SerializeField]
        internal bool numberingStartsAt0 = false;
        #endregion

        #region Properties
        public string Format
        {
            get { return format; }
        }

        public bool NumberingStartsAt0
        {
            get { return numberingStartsAt0; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// True when the format fits the kind of cell given (see the class summary).
        /// </summary>
        internal bool ValidateNamingConvention(bool is3D = false, bool usesChunking = false)
        {
            return FindProblem(is3D, usesChunking) == null;
        }

        /// <summary>
        /// Returns this convention when it fits the kind of cell given.
        /// </summary>
        /// <exception cref="InvalidNameException"> The format does not fit; the message says why. </exception>
        internal INamingConvention GetCorrectNamingConvention(bool is3D = false, bool usesChunking = false)
        {
            string problem = FindProblem(is3D, usesChunking);
            if (problem != null)
                throw new InvalidNameException(problem);

            return this;
        }

        /// <summary>
        /// Describes the first thing that keeps the format from naming the given kind of cell, or
        /// returns null when there is none.
        /// </summary>
        private string FindProblem(bool is3D, bool usesChunking)
        {
            string cellKind = (is3D ? "3D" : "2D") + (usesChunking ? " chunked" : " non-chunked") + " cells";

            if (string.IsNullOrEmpty(format))
                return "The naming convention has an empty format, so it cannot name " + cellKind + ".";

            if (!format.Contains("%x"))
                return "The naming convention format \"" + format + "\" has no column placeholder (%x), which every cell name needs.";

            if (!format.Contains("%y"))
                return "The naming convention format \"" + format + "\" has no row placeholder (%y), which every cell name needs.";

            bool hasLayer = format.Contains("%z");
            if (is3D && !hasLayer)
                return "The naming convention format \"" + format + "\" has no layer placeholder (%z), which is needed to name " + cellKind + ".";
            if (!is3D && hasLayer)
                return "The naming convention format \"" + format + "\" has a layer placeholder (%z), but " + cellKind + " have no layer.";

            bool hasChunk = format.Contains("%c");
            if (usesChunking && !hasChunk)
                return "The naming convention format \"" + format + "\" has no chunk placeholder (%c), which is needed to name " + cellKind + ".";
            if (!usesChunking && hasChunk)
                return "The naming convention format \"" + format + "\" has a chunk placeholder (%c), but " + cellKind + " have no chunks.";

            return null;
        }
        #endregion
    }
}

using System.Text;

namespace DynamicLoadingKit
{
    internal static class NamingConventionExtensions
    {
        #region Methods
        /// <summary>
        /// The convention a level of detail names its cells with. An unassigned convention (null,
        /// or one whose format was never filled in) gives the default for the kind of cell; an
        /// assigned one must fit the kind of cell.
        /// </summary>
        /// <exception cref="InvalidNameException"> An assigned convention does not fit. </exception>
        internal static INamingConvention GetCorrectNamingConvention(NamingConvention namingConvention, bool is3D, bool usesChunking)
        {
            if (namingConvention == null || string.IsNullOrEmpty(namingConvention.Format))
            {
                if (is3D)
                    return new Default3DNamingConvention(usesChunking);
                return new Default2DNamingConvention(usesChunking);
            }

            return namingConvention.GetCorrectNamingConvention(is3D, usesChunking);
        }

        /// <summary>
        /// Turns the convention's format into a string.Format pattern. The arguments the pattern
        /// expects are, in this order: the group name (only when baseName is null), the column,
        /// the row, the layer (only when is3D) and the chunk (only when multiChunk).
        /// <para>With baseName given, %g is replaced by baseName itself, so "%g_%x_%y" with
        /// baseName "Terrain" gives "Terrain_{0}_{1}"; without it the same format gives
        /// "{0}_{1}_{2}".</para>
        /// </summary>
        /// <remarks>The convention must fit the cells (checked by the naming convention before it
        /// is used): %z only for 3D cells and %c only for cells with chunks.</remarks>
        internal static string GetStringFormatVersion(this INamingConvention namingConvention, bool is3D, bool multiChunk, string baseName = null)
        {
            int columnArgument = baseName == null ? 1 : 0;
            int rowArgument = columnArgument + 1;
            int layerArgument = rowArgument + 1;
            int chunkArgument = is3D ? layerArgument + 1 : layerArgument;

            string format = namingConvention.Format;
            StringBuilder stringFormat = new StringBuilder(format.Length + 16);

            for (int i = 0; i < format.Length; ++i)
            {
                char character = format[i];

                if (character == '%' && i + 1 < format.Length)
                {
                    char placeholder = format[i + 1];
                    switch (placeholder)
                    {
                        case 'g':
                            if (baseName == null)
                                AppendArgument(stringFormat, 0);
                            else
                                stringFormat.Append(baseName);
                            ++i;
                            continue;
                        case 'x':
                            AppendArgument(stringFormat, columnArgument);
                            ++i;
                            continue;
                        case 'y':
                            AppendArgument(stringFormat, rowArgument);
                            ++i;
                            continue;
                        case 'z':
                            AppendArgument(stringFormat, layerArgument);
                            ++i;
                            continue;
                        case 'c':
                            AppendArgument(stringFormat, chunkArgument);
                            ++i;
                            continue;
                    }
                }

                stringFormat.Append(character);
            }

            return stringFormat.ToString();
        }

        private static void AppendArgument(StringBuilder stringFormat, int argumentIndex)
        {
            stringFormat.Append('{').Append(argumentIndex).Append('}');
        }
        #endregion
    }
}

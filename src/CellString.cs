/*
 * Turns a cell's coordinates and chunk index into the name string of a naming convention, and
 * reports the order in which that convention places its coordinate tokens. The constructor picks
 * one of eight formatting delegates, once, from three switches: zero-based numbering, a layer
 * coordinate and a chunk number. Each call to MatchStringToCell overwrites String and the
 * coordinate fields, so IsEqualTo compares against the cell matched most recently.
 * GetCellStringOrdering reads the raw convention format, not the derived string format.
 */
using System;

namespace DynamicLoadingKit
{
    public class CellString : ICellString
    {
        /// <summary>
        /// Values from the latest MatchStringToCell call, already shifted for zero-based numbering;
        /// only the delegates write them.
        /// </summary>
        private int row;
        private int column;
        private int layer;
        private int m_chunkIndex;

        /// <summary>
        /// Composite format for string.Format; every delegate passes column, row, then layer and
        /// chunk when used, so the placeholders built by GetStringFormatVersion must follow that
        /// argument order.
        /// </summary>
        private string stringFormat;

        /// <summary>
        /// Unchanged convention format, scanned by GetCellStringOrdering for its %g, %x, %y, %z and
        /// %c tokens.
        /// </summary>
        private string namingConventionFormat;

        public readonly string baseName;

        /// <summary>
        /// Null until MatchStringToCell first runs; after that, the name of the last cell matched.
        /// </summary>
        public string String
        {
            get;
            private set;
        }

        /// <summary>
        /// Takes a cell and a chunk index; the index is ignored unless multi-chunk naming was
        /// chosen.
        /// </summary>
        public System.Action<Cell, int> MatchStringToCell
        {
            get;
            private set;
        }

        public CellString(string baseName, INamingConvention namingConvention, bool is3DCellString, bool useMultiChunkNaming)
        {
            this.baseName = baseName;
            namingConventionFormat = namingConvention.Format;
            stringFormat = NamingConventionExtensions.GetStringFormatVersion(namingConvention, is3DCellString, useMultiChunkNaming, baseName);
            // Zero-based conventions subtract 1 from every value, so cell coordinates and chunk
            // indexes are read as starting at 1; row 1, column 3 is written as column 2, row 0.
            if (namingConvention.NumberingStartsAt0)
            {
                if (is3DCellString)
                {
                    if (useMultiChunkNaming)
                    {
                        MatchStringToCell = (cell, chunkIndex) =>
                        {
                            row = cell.row - 1;
                            column = cell.column - 1;
                            layer = cell.layer - 1;
                            m_chunkIndex = chunkIndex - 1;
                            String = string.Format(stringFormat, column, row, layer, m_chunkIndex);
                        };
                    }
                    else
                    {
                        MatchStringToCell = (cell, chunkIndex) =>
                        {
                            row = cell.row - 1;
                            column = cell.column - 1;
                            layer = cell.layer - 1;
                            String = string.Format(stringFormat, column, row, layer);
                        };
                    }
                }
                else
                {
                    if (useMultiChunkNaming)
                    {
                        MatchStringToCell = (cell, chunkIndex) =>
                        {
                            row = cell.row - 1;
                            column = cell.column - 1;
                            m_chunkIndex = chunkIndex - 1;
                            String = string.Format(stringFormat, column, row, m_chunkIndex);
                        };

                    }
                    else
                    {
                        MatchStringToCell = (cell, chunkIndex) =>
                        {
                            row = cell.row - 1;
                            column = cell.column - 1;
                            String = string.Format(stringFormat, column, row);
                        };
                    }
                }
            }
            else
            {
                // One-based conventions pass the cell's values through unchanged.
                if (is3DCellString)
                {
                    if (useMultiChunkNaming)
                    {
                        MatchStringToCell = (cell, chunkIndex) =>
                        {
                            row = cell.row;
                            column = cell.column;
                            layer = cell.layer;
                            m_chunkIndex = chunkIndex;
                            String = string.Format(stringFormat, column, row, layer, m_chunkIndex);
                        };

                    }
                    else
                    {
                        MatchStringToCell = (cell, chunkIndex) =>
                        {
                            row = cell.row;
                            column = cell.column;
                            layer = cell.layer;
                            String = string.Format(stringFormat, column, row, layer);
                        };
                    }
                }
                else
                {
                    if (useMultiChunkNaming)
                    {
                        MatchStringToCell = (cell, chunkIndex) =>
                        {
                            row = cell.row;
                            column = cell.column;
                            m_chunkIndex = chunkIndex;
                            String = string.Format(stringFormat, column, row, m_chunkIndex);
                        };
                    }
                    else
                    {
                        MatchStringToCell = (cell, chunkIndex) =>
                        {
                            row = cell.row;
                            column = cell.column;
                            String = string.Format(stringFormat, column, row);
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Ordinal string comparison with the last matched name; before any match String is null,
        /// so only a null argument returns true.
        /// </summary>
        public bool IsEqualTo(string str)
        {
            return str == String;
        }

        /// <summary>
        /// Returns Invalid unless the group token %g comes before every coordinate token and any %c
        /// comes after them all; otherwise it ranks the tokens by position.
        /// </summary>
        internal CellStringOrdering GetCellStringOrdering()
        {
            bool hasLayer = namingConventionFormat.Contains("%z");
            bool hasChunk = namingConventionFormat.Contains("%c");
            int groupNameIndex = namingConventionFormat.IndexOf("%g");
            int rowIndex = namingConventionFormat.IndexOf("%y");
            // IndexOf gives -1 for a missing token, so a missing %g never fails this test, while a
            // missing %y fails it whenever %g is present.
            if (groupNameIndex > rowIndex) return CellStringOrdering.Invalid;
            int columnIndex = namingConventionFormat.IndexOf("%x");
            if (groupNameIndex > columnIndex) return CellStringOrdering.Invalid;
            if (hasLayer)
            {
                int layerIndex = namingConventionFormat.IndexOf("%z");
                if (groupNameIndex > layerIndex) return CellStringOrdering.Invalid;
                if (hasChunk)
                {
                    int chunkIndex = namingConventionFormat.IndexOf("%c");
                    if (groupNameIndex > chunkIndex) return CellStringOrdering.Invalid;
                    // The chunk token must come last among the coordinates, whatever their own
                    // order.
                    if (chunkIndex < rowIndex || chunkIndex < columnIndex || chunkIndex < layerIndex) return CellStringOrdering.Invalid;
                }
                // For "%g_%z_%y_%x", layer sits at 3, row at 6 and column at 9, so layer precedes
                // both and row precedes column, giving Layer_Row_Column.
                if (layerIndex < rowIndex)
                {
                    if (layerIndex < columnIndex)
                    {
                        if (rowIndex < columnIndex) return CellStringOrdering.Layer_Row_Column;
                        else return CellStringOrdering.Layer_Column_Row;
                    }
                    else return CellStringOrdering.Column_Layer_Row;
                }
                else
                {
                    // Layer comes after row here; whether it also follows column decides between
                    // Row_Column_Layer and Row_Layer_Column.
                    if (rowIndex < columnIndex)
                    {
                        if (columnIndex < layerIndex) return CellStringOrdering.Row_Column_Layer;
                        else return CellStringOrdering.Row_Layer_Column;
                    }
                    else return CellStringOrdering.Column_Row_Layer;
                }
            }
            else
            {
                if (hasChunk)
                {
                    int chunkIndex = namingConventionFormat.IndexOf("%c");
                    if (groupNameIndex > chunkIndex) return CellStringOrdering.Invalid;
                    // Without a layer, the chunk token only has to follow row and column.
                    if (chunkIndex < rowIndex || chunkIndex < columnIndex) return CellStringOrdering.Invalid;
                }
                // For "%g_%x_%y", column at 3 precedes row at 6, giving Column_Row.
                if (rowIndex < columnIndex) return CellStringOrdering.Row_Column;
                else return CellStringOrdering.Column_Row;
            }
        }
    }
}

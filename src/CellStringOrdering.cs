/*
 * Orders in which row, column and optional layer appear in a cell string, with Invalid first as
 * the default.
 */
namespace DynamicLoadingKit
{
	internal enum CellStringOrdering
	{
		Invalid,
		Row_Column,
		Column_Row,
		Layer_Row_Column,
		Layer_Column_Row,
		Row_Layer_Column,
		Row_Column_Layer,
		Column_Layer_Row,
		Column_Row_Layer
	}
}

/*
 * Chooses whether objects and additional world cell data are skipped, copied or transferred.
 */
namespace DynamicLoadingKit
{
	internal enum CellCopyType
	{
		DontCopyObjectsAndAdditionalWorldCellData,
		CopyObjectsAndAdditionalWorldCellData,
		TransferObjectsAndAdditionalWorldCellData
	}
}

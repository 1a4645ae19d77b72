using UnityEngine;

namespace DynamicLoadingKit
{
    /// <summary>
    /// A Bounds Generator which creates a fairly tall box around
    /// a cell with a width and length, only.
    /// </summary>
    class BoundsGenerator2DXY : IBoundsGenerator
    {
        public Bounds GenerateBounds(WorldCell worldCell)
        {
            float cellWidth = worldCell.dimensions.width;
            float cellLength = worldCell.dimensions.length;
            // The box extends 4000 units either side of CellPosition.z.
            float cellHeight = 8000;

            // For example, position (100, 200, 0) with width 50 and length 30 gives center (125,
            // 215, 0).
            Vector3 center = new Vector3(
                worldCell.CellPosition.x + 0.5f * cellWidth,
                worldCell.CellPosition.y + 0.5f * cellLength,
                worldCell.CellPosition.z
                );

            return new Bounds(center, new Vector3(cellWidth, cellLength, cellHeight));
        }
    }
}

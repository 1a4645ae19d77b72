/*
 * Builds a cell's bounding box from its width, height and length, treating the cell position as
 * the box's minimum corner.
 */
using UnityEngine;

namespace DynamicLoadingKit {
    internal class BoundsGenerator3D : IBoundsGenerator {
        public Bounds GenerateBounds(WorldCell worldCell) {
            float width = worldCell.dimensions.width;
            float height = worldCell.dimensions.height;
            float length = worldCell.dimensions.length;
            // For example, a cell at (0,0,0) with dimensions 10, 4 and 6 gets the center (5,2,3).
            Vector3 cellCenterPosition = new Vector3(worldCell.CellPosition.x + 0.5f * width, worldCell.CellPosition.y + 0.5f * height, worldCell.CellPosition.z + 0.5f * length);
            return new Bounds(cellCenterPosition, new Vector3(width, height, length));
        }
    }
}

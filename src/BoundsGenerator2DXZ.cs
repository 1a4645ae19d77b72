/*
 * Builds a cell's bounding box that is centered over its X and Z extent, sits at the cell's own Y,
 * and has a fixed height.
 */
using UnityEngine;

namespace DynamicLoadingKit {
    internal class BoundsGenerator2DXZ : IBoundsGenerator {
        public Bounds GenerateBounds(WorldCell worldCell) {
            float width = worldCell.dimensions.width;
            // The fixed height ignores the cell's own height, so the box reaches 4000 units above
            // and below the cell's Y.
            float height = 8000.0f;
            float length = worldCell.dimensions.length;
            Vector3 cellCenterPosition = new Vector3(worldCell.CellPosition.x + 0.5f * width, worldCell.CellPosition.y, worldCell.CellPosition.z + 0.5f * length);
            return new Bounds(cellCenterPosition, new Vector3(width, height, length));
        }
    }
}

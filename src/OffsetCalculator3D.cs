using UnityEngine;

namespace DynamicLoadingKit
{
    /// <summary>
    /// Width runs along x, height along y and length along z. A cell 10 wide, 20 high and 30 long
    /// with a position offset of (0.5, 0, 0.5) gets the offset (5, 0, 15).
    /// </summary>
    internal class OffsetCalculator3D : IOffsetCalculator
    {
        private readonly Vector3 positionOffset;

        internal OffsetCalculator3D(Vector3 positionOffset)
        {
            this.positionOffset = positionOffset;
        }

        public Vector3 CalculateOffset(CellDimensions cellDimensions)
        {
            return new Vector3(positionOffset.x * cellDimensions.width, positionOffset.y * cellDimensions.height, positionOffset.z * cellDimensions.length);
        }
    }
}

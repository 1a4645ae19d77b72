using UnityEngine;

namespace DynamicLoadingKit
{
    /// <summary>
    /// Width runs along x and length along y; z is the unused axis and gets unusedAxisOffset as
    /// it is (the position offset's z is not used). A cell 10 wide and 30 long with a position
    /// offset of (0.5, 0.5, 0) and an unused axis offset of -1 gets the offset (5, 15, -1).
    /// </summary>
    internal class OffsetCalculator2DXY : IOffsetCalculator
    {
        private readonly Vector3 positionOffset;
        private readonly float unusedAxisOffset;

        internal OffsetCalculator2DXY(Vector3 positionOffset, float unusedAxisOffset)
        {
            this.positionOffset = positionOffset;
            this.unusedAxisOffset = unusedAxisOffset;
        }

        public Vector3 CalculateOffset(CellDimensions cellDimensions)
        {
            return new Vector3(positionOffset.x * cellDimensions.width, positionOffset.y * cellDimensions.length, unusedAxisOffset);
        }
    }
}

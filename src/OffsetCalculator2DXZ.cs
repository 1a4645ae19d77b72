using UnityEngine;

namespace DynamicLoadingKit
{
    /// <summary>
    /// Width runs along x and length along z; y is the unused axis and gets unusedAxisOffset as
    /// it is (the position offset's y is not used). A cell 10 wide and 30 long with a position
    /// offset of (0.5, 0, 0.5) and an unused axis offset of 2 gets the offset (5, 2, 15).
    /// </summary>
    internal class OffsetCalculator2DXZ : IOffsetCalculator
    {
        private readonly Vector3 positionOffset;
        private readonly float unusedAxisOffset;

        internal OffsetCalculator2DXZ(Vector3 positionOffset, float unusedAxisOffset)
        {
            this.positionOffset = positionOffset;
            this.unusedAxisOffset = unusedAxisOffset;
        }

        public Vector3 CalculateOffset(CellDimensions cellDimensions)
        {
            return new Vector3(positionOffset.x * cellDimensions.width, unusedAxisOffset, positionOffset.z * cellDimensions.length);
        }
    }
}

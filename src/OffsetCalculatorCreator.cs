using UnityEngine;

namespace DynamicLoadingKit
{
    internal static class OffsetCalculatorCreator
    {
        /// <summary>
        /// Picks the calculator for the world type. positionOffset is read as fractions of the
        /// cell's size on each axis the world uses, so (0.5, 0, 0.5) on an XZ world puts the
        /// cell's objects in the middle of every cell, whatever its size. unusedAxisOffset is an
        /// absolute offset on the axis a two-dimensional world does not use (y on XZ, z on XY);
        /// 3D worlds use every axis and ignore it.
        /// </summary>
        internal static IOffsetCalculator CreateOffsetCalculator(WorldType worldType, Vector3 positionOffset, float unusedAxisOffset)
        {
            switch (worldType)
            {
                case WorldType.Three_Dimensional:
                    return new OffsetCalculator3D(positionOffset);
                case WorldType.Two_Dimensional_On_XY_Axes:
                    return new OffsetCalculator2DXY(positionOffset, unusedAxisOffset);
                default:
                    return new OffsetCalculator2DXZ(positionOffset, unusedAxisOffset);
            }
        }
    }
}

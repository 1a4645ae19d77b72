/*
 * Whether a world is two-dimensional on the XZ or the XY axes, or fully three-dimensional.
 */
namespace DynamicLoadingKit
{
	public enum WorldType
	{
		Two_Dimensional_On_XZ_Axes,
		Two_Dimensional_On_XY_Axes,
		Three_Dimensional
	}
}

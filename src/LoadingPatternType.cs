/*
 * Loading pattern shapes: uniform ring, custom or sectioned, and non-uniform ring or custom.
 */
namespace DynamicLoadingKit
{
	public enum LoadingPatternType
	{
		UniformRing, UniformCustomShape, UniformSectioned, NonUniformRing, NonUniformCustomShape
	}
}

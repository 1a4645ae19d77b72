/*
 * A naming format string, plus a flag for whether numbering starts at 0.
 */
namespace DynamicLoadingKit
{
	public interface INamingConvention
	{
		string Format{get;}
		bool NumberingStartsAt0{get;}
	}
}

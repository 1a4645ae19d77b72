/*
 * Exposes an integer ID.
 */
namespace DynamicLoadingKit
{
	public interface IIdentifiable
	{
		int ID{get;}		
	}
}

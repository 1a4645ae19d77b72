/*
 * Describes an LOD group by its grid layer, LOD details, group name and world.
 */
namespace DynamicLoadingKit
{
	public interface ILODGroup
	{
		int          GridLayer      {get;}
		GridLODDetails GridLODDetails {get;}
		string			GroupName			{get;}
		World            World            {get;}
	}
}

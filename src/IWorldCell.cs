/*
 * Read-only view of a world cell: its bounds, size, position, level of detail, chunk count and
 * grid layer, and its indices on the base, world and endless grids. Toggle is the only member that
 * can be set.
 */
using UnityEngine;

namespace DynamicLoadingKit
{
	public interface IWorldCell
	{
		bool DoesCellHaveMultipleChunks{get;}
		bool Toggle{get;set;}
		Bounds      Bounds   {get;}
		Cell   	    BaseCellThisCellResidesIn {get;}
		Cell        CellOnWorldGrid	{get;}
		Cell        CellOnEndlessGrid{get;}
		float       Height   {get;}
		float       Length   {get;}
		float       Width    {get;}
		int         LevelOfDetail{get;}
		int         NumChunks{get;}
		int         GridLayer{get;}
		Vector3     CellPosition{get;}
		World  World    {get;}
		WorldGridBase	WorldGrid{get;}
	}
}

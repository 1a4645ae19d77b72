/*
 * Keeps Unity terrain neighbor links in step as grid cells with terrain are added and removed.
 * Before activation, each added cell's Terrain is looked up under its first cell object and linked
 * to adjacent cells found in worldCells. After activation, the terrains get auto-connect and a
 * grouping ID according to the grid layer's LOD setting, and TerrainUtility.AutoConnect runs once
 * the last batch arrives. Removal unlinks a cell from its neighbors on both sides and drops its
 * terrain, while OnCellsAddedInSingleFrame does both add steps in one pass.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Experimental.TerrainAPI;

namespace DynamicLoadingKit
{
	internal class TerrainCellNeighborer : ICellListener
	{
		//need this so I can set terrain neighbors if A Grid Layer has one of its cells missing for an LOD
		internal Dictionary<Cell, WorldCell> worldCells;		
		/// <summary>
		/// Yielded after each cell, which gives the caller a point to pause between cells.
		/// </summary>
		YieldOrContinue yieldOrContinue = new YieldOrContinue();
		
		public bool IgnoreLODTransitions {get{return false;}}
		
		/// <summary>
		/// Both add phases are used: the one before activation links neighbors, and the one after
		/// sets auto-connect.
		/// </summary>
		public bool InvokeOnCellsAddedMethodBeforeCellsAreActivated {get{return true;}}
		public bool InvokeOnCellsAddedMethodAfterCellsAreActivated {get{return true;}}
		
		public bool InvokeOnCellsRemovedMethodBeforeCellsAreDeactivated {get{return true;}}
		public bool InvokeOnCellsRemovedMethodAfterCellsAreDeactivated {get{return false;}}
		
		
		public IEnumerator<YieldInstruction> OnCellsRemoved (ReadOnlyList<WorldCell> cells, bool areCellsActive, int batchNumber, int totalBatchesToExpect)
		{
			// Only the first cell's type is checked, so a batch is treated as all terrain cells or
			// none, and the foreach cast expects the rest to match.
			if(cells[0] is WorldCellWithTerrain)
			{
				foreach(WorldCellWithTerrain c in cells)
				{
					ClearCellAndNeighbors(c);
					
					yield return yieldOrContinue;
				}
			}
		}
		
		void ClearCellAndNeighbors (WorldCell cellToNull)
		{
			var c = cellToNull as WorldCellWithTerrain;
			if(c == null)
				return;
			// Each link is cleared on both sides, so the neighbor keeps no reference back to this
			// cell.
			if(c.RightNeighbor != null)
			{
				c.RightNeighbor.LeftNeighbor = null;
				c.RightNeighbor = null;
			}
			if(c.LeftNeighbor != null)
			{
				c.LeftNeighbor.RightNeighbor = null;
				c.LeftNeighbor = null;
			}
			if(c.TopNeighbor != null)
			{
				c.TopNeighbor.BottomNeighbor = null;
				c.TopNeighbor = null;
			}
			if(c.BottomNeighbor != null)
			{
				c.BottomNeighbor.TopNeighbor = null;
				c.BottomNeighbor = null;
			}

			c.terrain = null;
		}
		
		public IEnumerator<YieldInstruction> OnCellsAdded (ReadOnlyList<WorldCell> cells, bool areCellsActive, int batchNumber, int totalBatchesToExpect)
		{
			if(cells[0] is WorldCellWithTerrain)
			{
				if(areCellsActive)
				{					
					// The grid layer's terrain methods take LevelOfDetail minus one; for example,
					// LOD 1 is passed as 0.
					int LOD = cells[0].LevelOfDetail - 1;

					if(cells[0].gridLayer.SetTerrainNeighborsForLOD(LOD))
					{
						int groupingID = cells[0].gridLayer.GetTerrainGroupingIDForLOD(LOD);
						foreach(WorldCellWithTerrain c in cells)
						{
							c.terrain.allowAutoConnect = true;
							c.terrain.groupingID = groupingID;

							yield return yieldOrContinue;
						}
					}
					else
					{
						// Auto-connect is turned off when the layer does not set neighbors for
						// this LOD.
						foreach(WorldCellWithTerrain c in cells)
						{
							c.terrain.allowAutoConnect = false;
							yield return yieldOrContinue;
						}
					}
				}
				else
				{
					
					foreach(WorldCellWithTerrain c in cells)
					{
						// Inactive children are included in the search because the cells are not
						// active yet.
						c.terrain = c.GetCellObjectBelongingToCell_ZeroBased(0).GetComponentInChildren<Terrain>(true);
						SetCellNeighbors(c);

						yield return yieldOrContinue;
					}
				}
			}
			// AutoConnect runs once per add, after the final batch of the active phase.
			if(areCellsActive && batchNumber == totalBatchesToExpect)
				TerrainUtility.AutoConnect();
		}

		//handle the same frame things a bit differently
		public void OnCellsAddedInSingleFrame (ReadOnlyList<WorldCell> cells, bool areCellsActive, int batchNumber, int totalBatchesToExpect)
		{
			if(cells[0] is WorldCellWithTerrain)
			{
				int LOD = cells[0].LevelOfDetail - 1;

				if(cells[0].gridLayer.SetTerrainNeighborsForLOD(LOD))
				{
					int groupingID = cells[0].gridLayer.GetTerrainGroupingIDForLOD(LOD);

					foreach(WorldCellWithTerrain c in cells)
					{
						c.terrain = c.GetCellObjectBelongingToCell_ZeroBased(0).GetComponentInChildren<Terrain>(true);
						c.terrain.allowAutoConnect = true;
						c.terrain.groupingID = groupingID;
						SetCellNeighbors(c);
					}
				}
				else
				{
					foreach(WorldCellWithTerrain c in cells)
					{
						c.terrain = c.GetCellObjectBelongingToCell_ZeroBased(0).GetComponentInChildren<Terrain>(true);
						c.terrain.allowAutoConnect = false;
						SetCellNeighbors(c);
					}
				}
			}
			
			// Unlike OnCellsAdded, this runs AutoConnect without checking areCellsActive.
			if(batchNumber == totalBatchesToExpect)
				TerrainUtility.AutoConnect();
		}
		
		void SetCellNeighbors (WorldCellWithTerrain cell)
		{
			// The probes below step the coordinate in turn; for column 4, row 7 they check column
			// 3, then column 5, then column 4 at rows 8 and 6. Each terrain cell found is linked
			// in both directions.
			Cell c = cell.zeroBasedCellOnEndlessGrid;

			//left neighbor
			c.column--;
			WorldCell neighbor;
			if( worldCells.TryGetValue(c, out neighbor))
			{
				var wc = neighbor as WorldCellWithTerrain;
				if(wc != null)
				{
					cell.LeftNeighbor = wc;
					wc.RightNeighbor = cell;
				}
			}
			//right neighbor
			c.column += 2;
			if( worldCells.TryGetValue(c, out neighbor))
			{
				var wc = neighbor as WorldCellWithTerrain;
				if(wc != null)
				{
					cell.RightNeighbor = wc;
					wc.LeftNeighbor = cell;
				}
			}
			// This restores the original column before the row probes.
			c.column--;
			//top neighbor
			c.row++;
			if(worldCells.TryGetValue(c, out neighbor))
			{
				var wc = neighbor as WorldCellWithTerrain;
				if(wc != null)
				{
					cell.TopNeighbor = wc;
					wc.BottomNeighbor = cell;
				}
			}
			c.row -= 2;
			//bottom neighbor
			if(worldCells.TryGetValue(c, out neighbor))
			{
				var wc = neighbor as WorldCellWithTerrain;
				if(wc != null)
				{
					cell.BottomNeighbor = wc;
					wc.TopNeighbor = cell;
				}
			}
		}
	}
}

/*
 * Holds a cell's Terrain and links to its four adjacent cells, and copies those neighbors'
 * terrains into Unity's terrain neighbor settings.
 */
using UnityEngine;

namespace DynamicLoadingKit
{
  public class WorldCellWithTerrain : WorldCell
  {
    internal Terrain terrain = null;
    public Terrain Terrain
    {
      get { return terrain; }
    }

    public WorldCellWithTerrain LeftNeighbor { get; internal set; } = null;
    public WorldCellWithTerrain TopNeighbor { get; internal set; } = null;
    public WorldCellWithTerrain RightNeighbor { get; internal set; } = null;
    public WorldCellWithTerrain BottomNeighbor { get; internal set; } = null;

    internal void ClearNeighborsAndNullTerrain()
    {
      NullNeighbors();
      // Clears Unity's terrain links before the reference is dropped, so terrain must be non-null
      // when this is called.
      terrain.SetNeighbors(null, null, null, null);
      terrain = null;
    }

    internal void NullNeighbors()
    {
      LeftNeighbor = TopNeighbor = RightNeighbor = BottomNeighbor = null;
    }

    internal void ResetNeighbors()
    {
      // Does nothing when this cell has no terrain.
      if (terrain != null)
      {
        // A missing neighbor, or one whose terrain is null, passes null for that side.
        Terrain l = LeftNeighbor != null ? LeftNeighbor.terrain : null;
        Terrain t = TopNeighbor != null ? TopNeighbor.terrain : null;
        Terrain r = RightNeighbor != null ? RightNeighbor.terrain : null;
        Terrain b = BottomNeighbor != null ? BottomNeighbor.terrain : null;
        terrain.SetNeighbors(l, t, r, b);
        // Flush applies the new neighbor settings to the terrain.
        terrain.Flush();
      }
    }
  }
}

// A plain stand-in for the Unity engine, not the engine: a terrain tile lying on the XZ plane
// from its position to position + size, with links to the tiles beside it.
namespace UnityEngine
{
    public class Terrain : Component
    {
        /// <summary>
        /// Stand-in only: the tile's extent along x and z (the engine keeps it in the terrain's
        /// data). TerrainUtility.AutoConnect uses it to find tiles placed edge to edge.
        /// </summary>
        public Vector3 size = new Vector3(1f, 0f, 1f);

        public bool allowAutoConnect { get; set; }

        public int groupingID { get; set; }

        /// <summary>The tile on the -x side.</summary>
        public Terrain leftNeighbor { get; private set; }

        /// <summary>The tile on the +z side.</summary>
        public Terrain topNeighbor { get; private set; }

        /// <summary>The tile on the +x side.</summary>
        public Terrain rightNeighbor { get; private set; }

        /// <summary>The tile on the -z side.</summary>
        public Terrain bottomNeighbor { get; private set; }

        public void SetNeighbors(Terrain left, Terrain top, Terrain right, Terrain bottom)
        {
            leftNeighbor = left;
            topNeighbor = top;
            rightNeighbor = right;
            bottomNeighbor = bottom;
        }

        /// <summary>Nothing is drawn here, so there is nothing to push to the renderer.</summary>
        public void Flush() { }
    }
}

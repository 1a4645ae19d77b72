// A plain stand-in for the Unity engine, not the engine: links terrain tiles placed edge to edge.
using System;
using System.Collections.Generic;

namespace UnityEngine.Experimental.TerrainAPI
{
    public static class TerrainUtility
    {
        /// <summary>
        /// For every terrain on an active object with allowAutoConnect, sets as neighbours the
        /// terrains of the same groupingID that touch its four edges (null where there is none).
        /// </summary>
        public static void AutoConnect()
        {
            List<Terrain> terrains = new List<Terrain>();
            foreach (GameObject gameObject in GameObject.all)
            {
                if (!gameObject.activeInHierarchy)
                    continue;
                foreach (Component component in gameObject.components)
                {
                    if (component is Terrain terrain && terrain.allowAutoConnect)
                        terrains.Add(terrain);
                }
            }

            foreach (Terrain terrain in terrains)
            {
                terrain.SetNeighbors(
                    FindNeighbor(terrain, terrains, -1, 0),
                    FindNeighbor(terrain, terrains, 0, 1),
                    FindNeighbor(terrain, terrains, 1, 0),
                    FindNeighbor(terrain, terrains, 0, -1));
            }
        }

        static Terrain FindNeighbor(Terrain terrain, List<Terrain> terrains, int stepX, int stepZ)
        {
            Vector3 position = terrain.transform.position;
            float expectedX = position.x + stepX * terrain.size.x;
            float expectedZ = position.z + stepZ * terrain.size.z;

            foreach (Terrain other in terrains)
            {
                if (ReferenceEquals(other, terrain) || other.groupingID != terrain.groupingID)
                    continue;
                Vector3 otherPosition = other.transform.position;
                if (Near(otherPosition.x, expectedX, terrain.size.x) && Near(otherPosition.z, expectedZ, terrain.size.z))
                    return other;
            }
            return null;
        }

        static bool Near(float a, float b, float scale)
        {
            return Math.Abs(a - b) <= 0.001f * Math.Max(1f, Math.Abs(scale));
        }
    }
}

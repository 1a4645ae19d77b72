using UnityEngine;
using UnityEngine.SceneManagement;

namespace DynamicLoadingKit
{
    /// <summary>
    /// A cell of a grid layer that has users: where it stands, how many users it has on each level
    /// of detail and the objects (chunks) attached to it. Chunk indexes are 1-based in the public
    /// methods and 0-based in the _ZeroBased ones.
    /// </summary>
    public class WorldCell : IAttachableWorldCell, IDetachableWorldCell
    {
        #region Fields
        internal GameObject[] chunks;
        internal bool positioned;
        internal Vector3 position;
        internal Vector3 offset;
        internal Bounds bounds;
        internal CellDimensions dimensions;

        internal Cell zeroBasedCellOnEndlessGrid;
        internal Cell oneBasedCellOnEndlessGrid;
        internal Cell oneBasedCellOnWorldGrid;
        internal Cell oneBasedBaseCellThisCellResidesIn;

        internal int indexOfActiveLOD;
        internal int indexOfPreviousLOD;
        internal int[] usersPerLOD;
        internal int totalUsers;

        internal GridLayer gridLayer;
        #endregion

        #region Properties
        public World World { get; internal set; }
        public WorldGridBase WorldGrid { get; internal set; }
        /// <summary>The 1-based grid layer the cell is on.</summary>
        public int GridLayer { get; internal set; }
        public int NumChunks { get; internal set; }
        /// <summary>The 1-based level of detail the cell's objects are at.</summary>
        public int LevelOfDetail { get; internal set; }
        public Vector3 CellObjectPosition { get; internal set; }
        public bool Toggle { get; set; }

        public bool DoesCellHaveMultipleChunks { get { return NumChunks > 1; } }
        public bool DoesCellHaveUsers { get { return totalUsers > 0; } }
        public Bounds Bounds { get { return bounds; } }
        public Cell BaseCellThisCellResidesIn { get { return oneBasedBaseCellThisCellResidesIn; } }
        public Cell CellOnWorldGrid { get { return oneBasedCellOnWorldGrid; } }
        public Cell CellOnEndlessGrid { get { return oneBasedCellOnEndlessGrid; } }
        public float Height { get { return dimensions.height; } }
        public float Length { get { return dimensions.length; } }
        public float Width { get { return dimensions.width; } }
        public Vector3 CellPosition { get { return position; } }
        #endregion

        #region Users
        internal void SetInitialUsers(int[] users)
        {
            totalUsers = 0;
            for (int i = 0; i < usersPerLOD.Length; ++i)
            {
                usersPerLOD[i] = users[i];
                totalUsers += users[i];
            }
            indexOfPreviousLOD = indexOfActiveLOD;
        }

        /// <summary>
        /// Adds the signed change in users per LOD. The active LOD is the lowest LOD with users;
        /// when it changes, or the last user leaves, the old one is kept in indexOfPreviousLOD.
        /// LevelOfDetail stays that of the cell's objects; the copy made for a new LOD sets its own.
        /// </summary>
        internal void UpdateUsers(int[] changeInUsers, out bool lodChanged)
        {
            int newActiveLOD = -1;
            for (int i = 0; i < usersPerLOD.Length; ++i)
            {
                usersPerLOD[i] += changeInUsers[i];
                totalUsers += changeInUsers[i];
                if (newActiveLOD == -1 && usersPerLOD[i] > 0)
                    newActiveLOD = i;
            }

            lodChanged = newActiveLOD != indexOfActiveLOD;
            if (!lodChanged)
                return;

            indexOfPreviousLOD = indexOfActiveLOD;
            if (newActiveLOD != -1)
                indexOfActiveLOD = newActiveLOD;
        }
        #endregion

        #region Cell Objects
        public void AttachCellObjectToCell(GameObject cellObject, CellObjectPositioned objectPositionedCorrectlyAlready, int chunkIndex)
        {
            // The object leaves the scene it was loaded from (which is unloaded after this) and
            // joins the scene of the World.
            if (World != null && cellObject.scene != World.gameObject.scene)
                SceneManager.MoveGameObjectToScene(cellObject, World.gameObject.scene);

            chunks[chunkIndex - 1] = cellObject;

            if (objectPositionedCorrectlyAlready == CellObjectPositioned.No ||
                (objectPositionedCorrectlyAlready == CellObjectPositioned.Maybe && cellObject.transform.position != CellObjectPosition))
                RepositionChunk(chunkIndex - 1);
        }

        public GameObject DetachCellObjectFromCell(int chunkIndex)
        {
            GameObject cellObject = chunks[chunkIndex - 1];
            chunks[chunkIndex - 1] = null;
            return cellObject;
        }

        public GameObject GetCellObjectBelongingToCell(int chunkIndex)
        {
            return chunks[chunkIndex - 1];
        }

        internal GameObject GetCellObjectBelongingToCell_ZeroBased(int chunkIndex)
        {
            return chunks[chunkIndex];
        }

        internal void RepositionChunk(int chunkIndex)
        {
            chunks[chunkIndex].transform.position = CellObjectPosition;
        }
        #endregion
    }
}

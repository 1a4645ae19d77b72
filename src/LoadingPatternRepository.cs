/*
 * Holds the serialized loading patterns along with editor view settings, and hands out initialized
 * runtime copies of those patterns. Lookups by one-based index, zero-based index, repository ID or
 * name each resolve to a position in the serialized array and then go through GetPatternByIndex.
 * That method keeps a non-serialized cache parallel to the serialized array and builds each
 * position's runtime copy only on its first request. A runtime copy is made by copying the stored
 * pattern into a new LoadingPattern, trimming its cell patterns according to its pre-init type,
 * and then initializing it, so repeated lookups of the same position return the same cached
 * instance.
 */
using System;
using UnityEngine;

namespace DynamicLoadingKit
{
    /// <summary>
    /// This class stores a user's settings when Dynamic Loading Kit's <see cref="LoadPatternEditingTool"/> is used. Only one such asset can exist in a single Unity project. The parenthesized number after Runtime_ in your asset's name will correspond to the <see cref="LoadingPattern"/>'s RepositoryID.
    /// </summary>
    public class LoadingPatternRepository : ScriptableObject
    {
        #region Fields and Backing Fields
        [SerializeField, HideInInspector]
        private int indexOfLastPatternEdited = 0;
        [SerializeField, HideInInspector]
        private int largestRepositoryIDUsed = 0;
        [SerializeField, HideInInspector]
        private bool changesSaved = true;
        [SerializeField, HideInInspector]
        private bool autoSaveChanges = true;
        // Editor related data.
        [SerializeField, HideInInspector]
        private bool showFullMenu = true;
        [SerializeField, HideInInspector]
        private bool camIsOrtho = true;
        [SerializeField, HideInInspector]
        private bool disableNonViewlingLayerElements = false;
        [SerializeField, HideInInspector]
        private float camOrthoSize = -1;

        // Editor Related Data -- camera positioning
        [SerializeField, HideInInspector]
        private Vector3 camPosition;
        [SerializeField, HideInInspector]
        private Vector3 camPivot;
        [SerializeField, HideInInspector]
        private Quaternion camRotation;

        [SerializeField, HideInInspector]
        private LoadingPattern[] loadingPatterns;
        /// <summary>
        /// Not saved with the asset, so the cache starts empty in each session and is filled lazily
        /// by GetPatternByIndex.
        /// </summary>
        [NonSerialized]
        private LoadingPattern[] runtimePatterns;
        #endregion




        #region Properties
        internal bool DoesPatternWithIDExist(int patternRepositoryID)
        {
            for(int i = 0; i < loadingPatterns.Length; i++)
            {
                if(loadingPatterns[i].RepositoryID == patternRepositoryID)
                    return true;
            }
            return false;
        }



        public LoadingPattern GetLoadingPatternByIndex(int indexOfPatternInRepository)
        {
            // Converts from one-based to zero-based, so index 1 reads element 0 and index 0
            // becomes -1, which the range check rejects.
            return GetLoadingPatternByIndex_ZeroBased(indexOfPatternInRepository - 1);
        }



        internal LoadingPattern GetLoadingPatternByIndex_ZeroBased(int indexOfPatternInRepository)
        {
            if(indexOfPatternInRepository < 0)
                throw new IndexOutOfRangeException("An attempt was made to access the loading pattern with index " + indexOfPatternInRepository + ". Values of 0 or less are not allowed. The index must be 1 or greater.");

            if(indexOfPatternInRepository >= loadingPatterns.Length)
                throw new IndexOutOfRangeException("An attempt was made to access the loading pattern with index " + indexOfPatternInRepository + ", however the Loading Pattern Repository called " + this.name + " only has " + loadingPatterns.Length + " pattern(s).");

            // A null entry is reported here with its own message rather than surfacing later
            // inside CopyTo.
            if(loadingPatterns[indexOfPatternInRepository] == null)
                throw new NullReferenceException("An attempt was made to access the loading pattern with index " + indexOfPatternInRepository + ", however the Loading Pattern Repository called " + this.name + " has a null value for that pattern. This should not happen. Please contact me at support@toolkit.example for assistance, providing this error, your invoice number, Unity Engine version, and any other data you think will be useful.");

            return GetPatternByIndex(indexOfPatternInRepository);
        }



        internal LoadingPattern[] LoadingPatterns
        {
            get { return loadingPatterns; }
        }



        internal LoadingPattern GetLoadingPatternByID(int ID)
        {
            int l = loadingPatterns.Length;
            for(int i = 0; i < l; i++)
            {
                // The first pattern with a matching ID wins; if the loop ends with no match, an
                // exception is thrown instead of returning null.
                if(loadingPatterns[i].RepositoryID == ID)
                    return GetPatternByIndex(i);
            }
            throw new InvalidOperationException("An attempt was made to get a loading pattern that does not exist in the repository " + this.name + ". It's probable that the loading pattern was removed from the repository.");
        }



        public LoadingPattern GetLoadingPatternByName(string nameOfPatternInRepository)
        {
            int indexOfPattern = -1;
            int length = loadingPatterns.Length;
            for(int i = 0; i < length; i++)
            {
                // String.CompareTo uses a culture-sensitive comparison, and the first match ends
                // the search; a null argument never matches, so it reaches the exception below.
                if(loadingPatterns[i].Name.CompareTo(nameOfPatternInRepository) == 0)
                {
                    indexOfPattern = i;
                    break;
                }
            }

            if(indexOfPattern == -1)
                throw new InvalidNameException("An attempt was made to access the loading pattern with name " + nameOfPatternInRepository + ", however that pattern could not be found in the repository called " + this.name + ".");

            return GetPatternByIndex(indexOfPattern);
        }



        private LoadingPattern GetPatternByIndex(int index)
        {
            // The cache takes its size from the serialized array on first use, so cache slot i
            // always corresponds to serialized pattern i.
            if(runtimePatterns == null)
                runtimePatterns = new LoadingPattern[loadingPatterns.Length];

            // The copy is built only once per slot, so later calls skip copying and
            // initialization.
            if(runtimePatterns[index] == null)
                SetRuntimePattern(index);

            return runtimePatterns[index];
        }


        void SetRuntimePattern(int index)
        {
            LoadingPattern theCopy = new LoadingPattern();
            loadingPatterns[index].CopyTo(theCopy);

            LoadingPatternType lpType = theCopy.GetPreInitLoadingPatternType();
            // Pattern types below UniformSectioned use only one cell pattern, so any extra entries
            // are cut off.
            if(lpType < LoadingPatternType.UniformSectioned && theCopy.cellPatterns.Length > 1)
            {
                // Array.Resize keeps element 0 and drops the rest; for example, four cell patterns
                // become one.
                System.Array.Resize(ref theCopy.cellPatterns, 1);
            }
            else if(lpType == LoadingPatternType.UniformSectioned)
            {
                // Don't bother re-allocating memory, just set the pattern to null
                // Memory doesn't get accessed later since the loading pattern
                // understands its unsectioned.
                theCopy.cellPatterns[0] = null;
            }

            // Initialization runs after the trimming, so it sees the adjusted cellPatterns array.
            theCopy.InitializeLoadingPattern();
            // The slot is filled only after initialization returns; if InitializeLoadingPattern
            // throws, the slot stays null and the next request tries again.
            runtimePatterns[index] = theCopy;
        }
        #endregion
    }
}

/*
 * Loads each chunk of each world-grid cell from its own Unity scene, attaches that scene's root
 * object to the cell, then unloads the scene. On first use it sorts the file names of all build
 * scenes together with their build indexes, either in one call or spread over frames. Each
 * per-LOD-group user turns that sorted list into a table that maps a cell and chunk number to a
 * build index by binary search. Loads go through SceneManager, and the user's sceneLoaded handler
 * moves each arriving scene from a pending dictionary, keyed by build index, into a loaded list
 * that the loader drains and attaches from. A user must build its table and start listening before
 * any load is issued, and it stops listening once the batch is attached; pooled LoadingScene
 * records are cleared and returned after each attach.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DynamicLoadingKit
{
    /// <summary>
    /// A <see cref="CellObjectLoader"/> that handles the loading and unloading of Unity scenes.
    /// </summary>
    [AddComponentMenu("Dynamic Loading Kit/Cell Object Loaders/Async Scene Loader")]
    public sealed class AsyncSceneLoader : CellObjectLoader
    {
        #region Member Variables
        /// <summary>
        /// When setLoadPriority is true, Awake writes loadPriority into
        /// Application.backgroundLoadingPriority, a global setting that affects every background
        /// load in the application, not only this loader's. sortScenesGradually only matters in
        /// LoadAndAttachCellChunksToCells; the single-frame preload always sorts in one call.
        /// </summary>
        [SerializeField]
        bool setLoadPriority = true, sortScenesGradually = false;
        [SerializeField]
        ThreadPriority loadPriority = ThreadPriority.Low;
        /// <summary>
        /// Checked once after each outer pass of the gradual sort; see GetScenesInBuildGradual.
        /// </summary>
        [SerializeField]
        int sortTickThreshold = 2500;
        /// <summary>
        /// Selects how LoadAndAttachCellChunksToCells batches its loads: one chunk awaited at a
        /// time, all chunks of one cell queued together, or, for any other value, every chunk of
        /// every cell queued together.
        /// </summary>
        [SerializeField]
        AsyncLoadStrategy asyncLoadStrategy = AsyncLoadStrategy.OneChunkAtATime;
        /// <summary>
        /// Scene file names sorted with string.CompareTo, with the build index each name came from
        /// stored at the same position in the next array. Both stay null until the first load
        /// request sorts them, and every user then reuses the same pair.
        /// </summary>
        string[] scenesInBuild = null;
        int[] buildIndexesOfScenes = null;
        /// <summary>
        /// Every record goes back to the pool with worldCell and rootObjectOfScene set to null, so
        /// the pool keeps no references to cells or GameObjects.
        /// </summary>
        SelfCreatingPool<LoadingScene> pool;
        /// <summary>
        /// A single scratch list given to every user for Scene.GetRootGameObjects; each
        /// OnSceneLoaded call reads it right after filling it, so its contents only mean something
        /// until the next scene callback.
        /// </summary>
        List<GameObject> reusableObjList = new List<GameObject>(1);
        YieldInstruction yieldOrContinue = new YieldOrContinue();

        /// <summary>
        /// True because the single-frame path uses SceneManager.LoadScene, whose scenes arrive in a
        /// later frame, so the preload call must come before AttachCellChunksToCellsInSingleFrame
        /// or loadedScenes has nothing to attach.
        /// </summary>
        public override bool IsSingleFrameAttachmentPreloadRequired
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region MonoBehaviour LifeCycle Methods
        /// <summary>
        /// Creates the pool before any load can ask for a record; the factory supplies new
        /// LoadingScene records.
        /// </summary>
        void Awake()
        {
            pool = new SelfCreatingPool<LoadingScene>(() => { return new LoadingScene(); });

            if (setLoadPriority)
                Application.backgroundLoadingPriority = loadPriority;
        }

        /// <summary>
        /// Unsubscribes every registered user from SceneManager.sceneLoaded so the users of a
        /// disabled loader stop catching scene loads; the null check covers the case where
        /// RegisteredUsers has not been set.
        /// </summary>
        void OnDisable()
        {
            if (RegisteredUsers != null)
            {
                foreach (AsyncSceneLoaderUser user in RegisteredUsers.RegistrantEntries())
                {
                    user.StopListeningForSceneAdditions();
                }
            }
        }
        #endregion

        #region Header Methods
        /// <summary>
        /// Fills the sorted name and build-index arrays in one call, using an insertion sort that
        /// reads names lazily. Before outer pass i, positions 0 to i hold sorted names; position i
        /// + 1 is read from its build path when it is first compared, and the inner loop compares
        /// adjacent pairs from i + 1 down to 1 without stopping early. Example: with Assets/B.unity
        /// at build index 0 and Assets/A.unity at 1, position 0 becomes B, pass 0 reads A and finds
        /// B greater, and the result is names A, B with build indexes 1, 0.
        /// </summary>
        void GetScenesInBuild(int sceneCount)
        {
            scenesInBuild = new string[sceneCount];
            buildIndexesOfScenes = new int[scenesInBuild.Length];

            // Group 2 captures the run of letters, digits, underscores and hyphens directly before
            // .unity, and replacing the whole match with it strips the folders and the extension,
            // so Assets/Levels/Cell_1-2.unity becomes Cell_1-2. These names must equal what the
            // cell string produces later, because lookup uses exact comparison.
            Regex regex = new Regex(@"([^/]*/)*([\w\d\-]*)\.unity");
            // Position 0 is filled before the loop, so pass 0 compares against a known name and
            // only meets the case where the right-hand slot is still empty.
            scenesInBuild[0] = regex.Replace(SceneUtility.GetScenePathByBuildIndex(0), "$2");
            buildIndexesOfScenes[0] = 0;

            // Each pass inserts position i + 1, so there are count - 1 passes; with one scene
            // there are none.
            int stop = scenesInBuild.Length - 1;
            for (int i = 0; i < stop; i++)
            {
                for (int j = i + 1; j > 0; j--)
                {
                    int index1 = j - 1, index2 = j;

                    if (scenesInBuild[index1] == null)
                    { //index1 empty
                        string comp1String = regex.Replace(SceneUtility.GetScenePathByBuildIndex(index1), "$2");

                        if (scenesInBuild[index2] == null)
                        { //both index1 and index2 are empty
                            string comp2String = regex.Replace(SceneUtility.GetScenePathByBuildIndex(index2), "$2");

                            // When the right-hand name sorts first, the two names go in swapped
                            // order. Their build indexes are index2 and index1 because neither
                            // slot has been read yet, and an unread slot's position is its build
                            // index.
                            if (comp1String.CompareTo(comp2String) > 0)
                            { //swap them if necessary
                                scenesInBuild[index1] = comp2String;
                                scenesInBuild[index2] = comp1String;

                                buildIndexesOfScenes[index1] = index2;
                                buildIndexesOfScenes[index2] = index1;
                            }
                            else
                            {
                                scenesInBuild[index1] = comp1String;
                                scenesInBuild[index2] = comp2String;

                                buildIndexesOfScenes[index1] = index1;
                                buildIndexesOfScenes[index2] = index2;
                            }
                        }
                        else
                        { //index1 is empty, but index2 is not
                          //only swap them if necessary
                            if (comp1String.CompareTo(scenesInBuild[index2]) > 0)
                            {
                                scenesInBuild[index1] = scenesInBuild[index2];
                                scenesInBuild[index2] = comp1String;

                                buildIndexesOfScenes[index1] = buildIndexesOfScenes[index2];
                                buildIndexesOfScenes[index2] = index1;
                            }
                            else
                            {
                                scenesInBuild[index1] = comp1String;
                                buildIndexesOfScenes[index1] = index1;
                            }
                        }
                    }
                    else if (scenesInBuild[index2] == null)
                    { //index2 is empty, but index1 is not
                        // The right-hand slot is the one inserted in this pass. Its name is read
                        // from build index index2; if it belongs to the left of its neighbour, the
                        // neighbour moves right with its stored build index and the left slot
                        // takes index2.
                        string comp2String = regex.Replace(SceneUtility.GetScenePathByBuildIndex(index2), "$2");
                        //only swap them if necessary
                        if (scenesInBuild[index1].CompareTo(comp2String) > 0)
                        {
                            scenesInBuild[index2] = scenesInBuild[index1];
                            scenesInBuild[index1] = comp2String;

                            buildIndexesOfScenes[index2] = buildIndexesOfScenes[index1];
                            buildIndexesOfScenes[index1] = index2;
                        }
                        else
                        {
                            scenesInBuild[index2] = comp2String;
                            buildIndexesOfScenes[index2] = index2;
                        }
                    }
                    else if (scenesInBuild[index1].CompareTo(scenesInBuild[index2]) > 0)
                    { //neither index1 nor index2 are empty, only swap them if necessary
                        // A plain adjacent swap moves the name and the build index together. This
                        // keeps the two arrays aligned, which the lookup relies on when it turns a
                        // found name position back into a build index.
                        string tmpString = scenesInBuild[index1];
                        int tmpInt = buildIndexesOfScenes[index1];

                        scenesInBuild[index1] = scenesInBuild[index2];
                        buildIndexesOfScenes[index1] = buildIndexesOfScenes[index2];

                        scenesInBuild[index2] = tmpString;
                        buildIndexesOfScenes[index2] = tmpInt;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the same lazy insertion sort as GetScenesInBuild, but position 0 is not filled
        /// first, so pass 0 reads both names. The work is cut into frames: the enumerator yields
        /// null after every 2400 inner comparisons, and again after an outer pass when the running
        /// count exceeds sortTickThreshold. The arrays are assigned at the start, so scenesInBuild
        /// is non-null but incomplete until the enumerator has run to its end, and callers must
        /// drain it before anything else reads the arrays.
        /// </summary>
        IEnumerator<YieldInstruction> GetScenesInBuildGradual(int sceneCount)
        {
            scenesInBuild = new string[sceneCount];
            buildIndexesOfScenes = new int[scenesInBuild.Length];

            Regex regex = new Regex(@"([^/]*/)*([\w\d\-]*)\.unity");
            
            // iterationCount counts inner comparisons across passes and returns to 0 at each
            // yield.
            int iterationCount = 0,
                iterationThreshold = 2400,
                stop = scenesInBuild.Length - 1;
            for (int i = 0; i < stop; i++)
            {
                for (int j = i + 1; j > 0; j--)
                {
                    int index1 = j - 1, index2 = j;

                    if (scenesInBuild[index1] == null)
                    { //index1 empty
                        string comp1String = regex.Replace(SceneUtility.GetScenePathByBuildIndex(index1), "$2");

                        if (scenesInBuild[index2] == null)
                        { //both index1 and index2 are empty
                            // Both slots being unread happens on pass 0 here, because position 0
                            // is not filled before the loop.
                            string comp2String = regex.Replace(SceneUtility.GetScenePathByBuildIndex(index2), "$2");

                            if (comp1String.CompareTo(comp2String) > 0)
                            { //swap them if necessary
                                scenesInBuild[index1] = comp2String;
                                scenesInBuild[index2] = comp1String;

                                buildIndexesOfScenes[index1] = index2;
                                buildIndexesOfScenes[index2] = index1;
                            }
                            else
                            {
                                scenesInBuild[index1] = comp1String;
                                scenesInBuild[index2] = comp2String;

                                buildIndexesOfScenes[index1] = index1;
                                buildIndexesOfScenes[index2] = index2;
                            }
                        }
                        else
                        { //index1 is empty, but index2 is not
                          //only swap them if necessary
                            if (comp1String.CompareTo(scenesInBuild[index2]) > 0)
                            {
                                scenesInBuild[index1] = scenesInBuild[index2];
                                scenesInBuild[index2] = comp1String;

                                buildIndexesOfScenes[index1] = buildIndexesOfScenes[index2];
                                buildIndexesOfScenes[index2] = index1;
                            }
                            else
                            {
                                scenesInBuild[index1] = comp1String;
                                buildIndexesOfScenes[index1] = index1;
                            }
                        }
                    }
                    else if (scenesInBuild[index2] == null)
                    { //index2 is empty, but index1 is not
                        string comp2String = regex.Replace(SceneUtility.GetScenePathByBuildIndex(index2), "$2");
                        //only swap them if necessary
                        if (scenesInBuild[index1].CompareTo(comp2String) > 0)
                        {
                            scenesInBuild[index2] = scenesInBuild[index1];
                            scenesInBuild[index1] = comp2String;

                            buildIndexesOfScenes[index2] = buildIndexesOfScenes[index1];
                            buildIndexesOfScenes[index1] = index2;
                        }
                        else
                        {
                            scenesInBuild[index2] = comp2String;
                            buildIndexesOfScenes[index2] = index2;
                        }
                    }
                    else if (scenesInBuild[index1].CompareTo(scenesInBuild[index2]) > 0)
                    { //neither index1 nor index2 are empty, only swap them if necessary
                        string tmpString = scenesInBuild[index1];
                        int tmpInt = buildIndexesOfScenes[index1];

                        scenesInBuild[index1] = scenesInBuild[index2];
                        buildIndexesOfScenes[index1] = buildIndexesOfScenes[index2];

                        scenesInBuild[index2] = tmpString;
                        buildIndexesOfScenes[index2] = tmpInt;
                    }

                    // Example: when a comparison brings the count from 2399 to 2400, the sort
                    // pauses in the middle of a pass and resumes at the next j with the count at
                    // 0.
                    if (++iterationCount == iterationThreshold)
                    {
                        iterationCount = 0;
                        yield return null;
                    }
                }
                
                // This extra pause fires only when the running count has passed sortTickThreshold
                // at the end of an outer pass.
                if (iterationCount > sortTickThreshold)
                {
                    iterationCount = 0;
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Each LOD group gets its own user with its own lookup table and its own pending and
        /// loaded collections; all users share the loader's reusableObjList.
        /// </summary>
        protected override CellObjectLoaderUser CreateNewUser(ILODGroup LODGroup)
        {
            return new AsyncSceneLoaderUser(LODGroup, reusableObjList);
        }
        #endregion

        #region CellObjectLoader Methods
        /// <summary>
        /// Single-frame counterpart of LoadAndAttachCellChunksToCells. It always sorts
        /// synchronously, prepares the user's table and subscription, and calls
        /// SceneManager.LoadScene (not the async variant) for every chunk of every cell without
        /// waiting. The scenes arrive in a later frame through OnSceneLoaded, and
        /// AttachCellChunksToCellsInSingleFrame attaches them.
        /// </summary>
        public override void PerformSingleFrameAttachmentPreload<T>(List<T> cells, int loaderID)
        {
            if (scenesInBuild == null)
                GetScenesInBuild(SceneManager.sceneCountInBuildSettings);

            AsyncSceneLoaderUser user = (AsyncSceneLoaderUser)RegisteredUsers[loaderID];
            ICellString cellStringScript = user.CellString;

            // The table must exist before GetBuildIndex is called, and the handler must be
            // subscribed before any load is issued; otherwise arriving scenes are not recognised
            // and their records stay in loadingScenes.
            user.BuildTableIfNotAlreadyBuilt(scenesInBuild, buildIndexesOfScenes, cellStringScript);
            user.ListenForSceneAdditions();

            foreach (T cell in cells)
            {
                // Chunk numbers run from 1 to NumChunks, matching the table's storage at
                // chunkIndex - 1.
                for (int chunk = 1; chunk <= cell.NumChunks; chunk++)
                {
                    cellStringScript.MatchStringToCell(cell.CellOnWorldGrid, chunk);
                    int buildIndex = user.GetBuildIndex(cell.CellOnWorldGrid, chunk);

                    LoadingScene loadingScene = pool.GetObject();
                    loadingScene.worldCell = cell;
                    loadingScene.chunkIndex = chunk;
                    
                    // Registering before LoadScene lets OnSceneLoaded recognise the scene by its
                    // build index. Each chunk gets its own pooled record because many loads are
                    // pending at once.
                    user.AddLoadingScene(buildIndex, loadingScene);
                    SceneManager.LoadScene(buildIndex, LoadSceneMode.Additive);
                }
            }
        }

        /// <summary>
        /// Drains every scene that has arrived since the preload: it attaches each root to its
        /// cell, unloads the source scene, returns the record to the pool, then clears the list and
        /// unsubscribes. Scenes that have not arrived by the time of this call are not attached by
        /// it.
        /// </summary>
        public override void AttachCellChunksToCellsInSingleFrame<T>(List<T> cells, int loaderID)
        {
            AsyncSceneLoaderUser user = (AsyncSceneLoaderUser)RegisteredUsers[loaderID];

            foreach (LoadingScene loadedScene in user.loadedScenes)
            {
                // UnprocessedScenes is decremented here directly instead of through
                // GetLoadedSceneAtIndex: one decrement per arrived scene, matching the one
                // increment AddLoadingScene made for it.
                user.UnprocessedScenes--;
                // The scene is read from the root before attaching, so the unload targets the
                // scene the root arrived in, whatever the attach call does to the root.
                Scene sceneObj = loadedScene.rootObjectOfScene.scene;

                loadedScene.worldCell.AttachCellObjectToCell(loadedScene.rootObjectOfScene, CellObjectPositioned.Maybe, loadedScene.chunkIndex);
                SceneManager.UnloadSceneAsync(sceneObj);
                
                loadedScene.worldCell = null;
                loadedScene.rootObjectOfScene = null;

                pool.AddObject(loadedScene);
            }

            // Cleared after the loop, because removing items from a List inside foreach over it
            // throws.
            user.loadedScenes.Clear();
            user.StopListeningForSceneAdditions();
        }

        /// <summary>
        /// Coroutine-style loader. It sorts the build scenes if needed, either inline or by
        /// forwarding the gradual sort's pauses so the caller spreads the sort over frames. It then
        /// prepares the table and subscription, runs the configured strategy, and unsubscribes at
        /// the end. Every value it yields is null or forwarded from the sort, so the code driving
        /// this enumerator decides how long each wait lasts.
        /// </summary>
        public sealed override IEnumerator<YieldInstruction> LoadAndAttachCellChunksToCells<T>(List<T> cells, int loaderID)
        {
            if (scenesInBuild == null)
            {
                int sceneCount = SceneManager.sceneCountInBuildSettings;
                if (!sortScenesGradually)
                {
                    GetScenesInBuild(sceneCount);
                }
                else
                {
                    // Forwarding en.Current keeps the sort's pauses visible to whoever drives this
                    // enumerator.
                    IEnumerator<YieldInstruction> en = GetScenesInBuildGradual(sceneCount);
                    while (en.MoveNext())
                        yield return en.Current;
                }

            }
                

            AsyncSceneLoaderUser user = (AsyncSceneLoaderUser)RegisteredUsers[loaderID];
            ICellString cellStringScript = user.CellString;

            // Same order as the single-frame path: the table is built before any lookup, and the
            // subscription is in place before the first LoadSceneAsync.
            user.BuildTableIfNotAlreadyBuilt(scenesInBuild, buildIndexesOfScenes, cellStringScript);
            user.ListenForSceneAdditions();

            if (asyncLoadStrategy == AsyncLoadStrategy.OneChunkAtATime)
            {
                // One instance serves every chunk, because only one load is in flight at a time.
                // OnSceneLoaded removes its key before the next AddLoadingScene, and the list is
                // cleared after each attach, so entry 0 is the newest root.
                LoadingScene loadingScene = pool.GetObject();
                foreach (T cell in cells)
                {
                    for (int chunk = 1; chunk <= cell.NumChunks; chunk++)
                    {
                        cellStringScript.MatchStringToCell(cell.CellOnWorldGrid, chunk);
                        int buildIndex = user.GetBuildIndex(cell.CellOnWorldGrid, chunk);
                        // The load starts before the record is registered, but no yield comes
                        // between the two calls, so registration is in place before this coroutine
                        // gives up control.
                        AsyncOperation asyncOp = SceneManager.LoadSceneAsync(buildIndex, LoadSceneMode.Additive);

                        loadingScene.chunkIndex = chunk;
                        loadingScene.worldCell = cell;
                        user.AddLoadingScene(buildIndex, loadingScene);

                        // Two waits: isDone covers the load itself, and the list check covers the
                        // sceneLoaded callback, so the root is known before the attach.
                        while (!asyncOp.isDone) { yield return null; }
                        while (user.loadedScenes.Count == 0)
                            yield return null;

                        // GetLoadedSceneAtIndex also decrements UnprocessedScenes, pairing with
                        // the increment AddLoadingScene made for this chunk.
                        LoadingScene loadedScene = user.GetLoadedSceneAtIndex(0);
                        Scene sceneObj = loadedScene.rootObjectOfScene.scene;
                        loadedScene.worldCell.AttachCellObjectToCell(loadedScene.rootObjectOfScene, CellObjectPositioned.Maybe, loadedScene.chunkIndex);
                        SceneManager.UnloadSceneAsync(sceneObj);
                        user.loadedScenes.Clear();
                    }
                }

                // The shared record is cleared and pooled once, after the last chunk; it is taken
                // from the pool even when cells is empty.
                loadingScene.worldCell = null;
                loadingScene.rootObjectOfScene = null;
                pool.AddObject(loadingScene);
            }
            else if (asyncLoadStrategy == AsyncLoadStrategy.OneCellAtATime)
            {
                // For each cell, every chunk load starts with allowSceneActivation set to false
                // and its own pooled record, so the cell's scenes load in the background but none
                // activates until the loop below allows it.
                foreach (T cell in cells)
                {
                    for (int chunk = 1; chunk <= cell.NumChunks; chunk++)
                    {
                        cellStringScript.MatchStringToCell(cell.CellOnWorldGrid, chunk);
                        int buildIndex = user.GetBuildIndex(cell.CellOnWorldGrid, chunk);
                        AsyncOperation asyncOp = SceneManager.LoadSceneAsync(buildIndex, LoadSceneMode.Additive);
                        asyncOp.allowSceneActivation = false;

                        LoadingScene loadingScene = pool.GetObject();
                        loadingScene.chunkIndex = chunk;
                        loadingScene.worldCell = cell;
                        user.AddLoadingScene(buildIndex, loadingScene);
                        // Operations are queued in request order, and the loop below grants
                        // activation to them in that order.
                        user.asyncOperations.Enqueue(asyncOp);
                    }

                    // One pause follows the issuing of a cell's loads before the first operation
                    // is checked.
                    yield return null;

                    // Go through all of the async operations
                    do
                    {
                        // The do-while dequeues before it checks the count, so each cell needs at
                        // least one chunk; Queue.Dequeue throws on an empty queue.
                        AsyncOperation asyncOp = user.asyncOperations.Dequeue();
                        while (!asyncOp.isDone)
                        {
                            // While activation is held back, Unity stops an operation's progress
                            // at 0.9, so reaching that value means the data is loaded and only
                            // activation remains; setting allowSceneActivation lets the operation
                            // finish on a later frame.
                            if (asyncOp.progress >= 0.9f)
                            {
                                asyncOp.allowSceneActivation = true;
                            }
                            else if (user.loadedScenes.Count > 0)
                            {
                                // While the current operation is still loading, scenes that have
                                // already arrived are attached now instead of waiting for the
                                // whole cell, which spreads the attach work across frames.
                                for (int i = 0; i < user.loadedScenes.Count; i++)
                                {
                                    LoadingScene loadedScene = user.GetLoadedSceneAtIndex(i);
                                    Scene sceneObj = loadedScene.rootObjectOfScene.scene;
                                    loadedScene.worldCell.AttachCellObjectToCell(loadedScene.rootObjectOfScene, CellObjectPositioned.Maybe, loadedScene.chunkIndex);
                                    SceneManager.UnloadSceneAsync(sceneObj);

                                    loadedScene.worldCell = null;
                                    loadedScene.rootObjectOfScene = null;
                                    pool.AddObject(loadedScene);
                                }
                                user.loadedScenes.Clear();
                            }

                            yield return null;
                        }
                    } while (user.asyncOperations.Count > 0);

                    // The loop above stops as soon as an operation reports done, without attaching
                    // what arrives with it, so this loop keeps draining loadedScenes each frame
                    // until GetLoadedSceneAtIndex has counted off every registered chunk.
                    while (user.UnprocessedScenes > 0)
                    {
                        for (int i = 0; i < user.loadedScenes.Count; i++)
                        {
                            LoadingScene loadedScene = user.GetLoadedSceneAtIndex(i);
                            Scene sceneObj = loadedScene.rootObjectOfScene.scene;
                            loadedScene.worldCell.AttachCellObjectToCell(loadedScene.rootObjectOfScene, CellObjectPositioned.Maybe, loadedScene.chunkIndex);
                            SceneManager.UnloadSceneAsync(sceneObj);

                            loadedScene.worldCell = null;
                            loadedScene.rootObjectOfScene = null;
                            pool.AddObject(loadedScene);
                        }
                        user.loadedScenes.Clear();

                        yield return null;
                    }
                }
            }
            else
            {
                // Any other strategy issues every chunk of every cell before waiting, then runs
                // the same activation-and-drain sequence once over the whole batch.
                foreach (T cell in cells)
                {
                    for (int chunk = 1; chunk <= cell.NumChunks; chunk++)
                    {
                        cellStringScript.MatchStringToCell(cell.CellOnWorldGrid, chunk);
                        int buildIndex = user.GetBuildIndex(cell.CellOnWorldGrid, chunk);
                        AsyncOperation asyncOp = SceneManager.LoadSceneAsync(buildIndex, LoadSceneMode.Additive);
                        asyncOp.allowSceneActivation = false;

                        LoadingScene loadingScene = pool.GetObject();
                        loadingScene.chunkIndex = chunk;
                        loadingScene.worldCell = cell;
                        user.AddLoadingScene(buildIndex, loadingScene);
                        user.asyncOperations.Enqueue(asyncOp);
                    }
                }

                yield return null;

                // Go through all of the async operations
                do
                {
                    // Same handling per operation as in the per-cell branch; here the queue spans
                    // all cells, so the batch needs at least one chunk overall.
                    AsyncOperation asyncOp = user.asyncOperations.Dequeue();
                    while (!asyncOp.isDone)
                    {
                        if (asyncOp.progress >= 0.9f)
                        {
                            asyncOp.allowSceneActivation = true;
                        }
                        else if (user.loadedScenes.Count > 0)
                        {
                            for (int i = 0; i < user.loadedScenes.Count; i++)
                            {
                                LoadingScene loadedScene = user.GetLoadedSceneAtIndex(i);
                                Scene sceneObj = loadedScene.rootObjectOfScene.scene;
                                loadedScene.worldCell.AttachCellObjectToCell(loadedScene.rootObjectOfScene, CellObjectPositioned.Maybe, loadedScene.chunkIndex);
                                SceneManager.UnloadSceneAsync(sceneObj);

                                loadedScene.worldCell = null;
                                loadedScene.rootObjectOfScene = null;
                                pool.AddObject(loadedScene);
                            }
                            user.loadedScenes.Clear();
                        }

                        yield return null;
                    }
                } while (user.asyncOperations.Count > 0);

                // Attaches the arrivals still outstanding after the last operation reports done,
                // as in the per-cell branch.
                while (user.UnprocessedScenes > 0)
                {
                    for (int i = 0; i < user.loadedScenes.Count; i++)
                    {
                        LoadingScene loadedScene = user.GetLoadedSceneAtIndex(i);
                        Scene sceneObj = loadedScene.rootObjectOfScene.scene;
                        loadedScene.worldCell.AttachCellObjectToCell(loadedScene.rootObjectOfScene, CellObjectPositioned.Maybe, loadedScene.chunkIndex);
                        SceneManager.UnloadSceneAsync(sceneObj);

                        loadedScene.worldCell = null;
                        loadedScene.rootObjectOfScene = null;
                        pool.AddObject(loadedScene);
                    }
                    user.loadedScenes.Clear();

                    yield return null;
                }
            }

            // Unsubscribing last means scenes are no longer routed to this user after the
            // coroutine completes; the next call subscribes again.
            user.StopListeningForSceneAdditions();
        }
        #endregion
        
        #region Helper Classes
        /// <summary>
        /// Holds per-LOD-group state for one batch. UnprocessedScenes counts registered chunks not
        /// yet taken from loadedScenes, loadingScenes holds records still waiting for their scene
        /// keyed by build index, and loadedScenes holds records whose root has arrived and waits to
        /// be attached.
        /// </summary>
        class AsyncSceneLoaderUser : CellObjectLoaderUser
        {
            internal SceneLookupTable sceneLookupTable;
            internal ILODGroup LODGroup;
            internal int UnprocessedScenes { get; set; }
            internal Dictionary<int, LoadingScene> loadingScenes = new Dictionary<int, LoadingScene>();
            internal Queue<AsyncOperation> asyncOperations = new Queue<AsyncOperation>();
            internal List<LoadingScene> loadedScenes = new List<LoadingScene>();
            /// <summary>
            /// Tracks whether OnSceneLoaded is attached to SceneManager.sceneLoaded, so
            /// StopListeningForSceneAdditions removes it only when it was added.
            /// </summary>
            bool subscribed = false;
            List<GameObject> reusableObjList;
            
            public AsyncSceneLoaderUser(ILODGroup LODGroup, List<GameObject> reusableObjList) : base(LODGroup)
            {
                this.LODGroup = LODGroup;
                // The table's shape comes from the grid at construction;
                // BuildTableIfNotAlreadyBuilt fills its contents later.
                sceneLookupTable = new SceneLookupTable(LODGroup.GridLODDetails);
                this.reusableObjList = reusableObjList;
            }
            
            /// <summary>
            /// Builds the table once per user. The flag is set only after a successful build, so a
            /// SceneNotFoundException leaves it unbuilt and the next call tries again.
            /// </summary>
            internal void BuildTableIfNotAlreadyBuilt(string[] sortedSceneNames, int[] sortedBuildIndexes, ICellString cellString)
            {
                if (sceneLookupTable.tableBuilt)
                    return;

                sceneLookupTable.BuildLookupTable(sortedSceneNames, sortedBuildIndexes, cellString);
                sceneLookupTable.tableBuilt = true;
            }

            internal int GetBuildIndex(Cell worldGridCell, int chunk)
            {
                return sceneLookupTable.GetBuildIndex(worldGridCell, chunk);
            }

            /// <summary>
            /// Dictionary.Add throws when this build index is already pending, so one user cannot
            /// request the same scene twice before the first load arrives.
            /// </summary>
            internal void AddLoadingScene(int buildIndex, LoadingScene loadingScene)
            {
                UnprocessedScenes++;
                loadingScenes.Add(buildIndex, loadingScene);
            }

            /// <summary>
            /// Every call counts one scene as processed, so callers must call it exactly once per
            /// entry they take; reading loadedScenes directly skips that count.
            /// </summary>
            internal LoadingScene GetLoadedSceneAtIndex(int index)
            {
                UnprocessedScenes--;

                return loadedScenes[index];
            }

            /// <summary>
            /// sceneLoaded fires for every scene loaded anywhere, so the handler ignores
            /// single-mode loads and any build index this user has not registered.
            /// </summary>
            void OnSceneLoaded(Scene scene, LoadSceneMode mode)
            {
                if (mode != LoadSceneMode.Additive)
                    return;

                LoadingScene loadingScene;
                int sceneBuildIndex = scene.buildIndex;
                if (!loadingScenes.TryGetValue(sceneBuildIndex, out loadingScene))
                    return;

                // Each cell scene is expected to have exactly one root object: extra roots are
                // logged and not attached, and a scene with no root makes the access at index 0
                // throw.
                scene.GetRootGameObjects(reusableObjList);

                if (reusableObjList.Count > 1)
                    Debug.LogError("More than one root object was found in the loaded scene " + scene.name + ". " +
                            "This is not allowed!! Attaching only the first root object to the cell.");
                
                loadingScene.rootObjectOfScene = reusableObjList[0];
                
                // Removing the key frees the build index, so a later AddLoadingScene for the same
                // scene does not throw.
                loadingScenes.Remove(sceneBuildIndex);
                loadedScenes.Add(loadingScene);
            }

            internal void ListenForSceneAdditions()
            {
                SceneManager.sceneLoaded += OnSceneLoaded;
                subscribed = true;
            }

            internal void StopListeningForSceneAdditions()
            {
                if(subscribed)
                {
                    SceneManager.sceneLoaded -= OnSceneLoaded;
                    subscribed = false;
                }
            }
        }

        /// <summary>
        /// A jagged table from grid cell to per-chunk build indexes. The outer index is the cell's
        /// flat position computed from its 1-based row, column and layer; each inner array has one
        /// slot per chunk, and empty grid cells keep a null inner array.
        /// </summary>
        internal class SceneLookupTable
        {
            int[][] sceneBuildIndexes;
            int rows, columns, layers;
            /// <summary>
            /// Chosen once in the constructor so 2D and 3D grids share every lookup path.
            /// </summary>
            System.Func<Cell, int> GetIndexFromCell;
            internal bool tableBuilt = false;

            public SceneLookupTable(GridLODDetails lodDetails)
            {
                WorldGridBase worldGrid = lodDetails.WorldGrid;
                rows = worldGrid.Rows;
                columns = worldGrid.Columns;

                if (!worldGrid.IsWorldGrid3D)
                {
                    layers = 1;

                    sceneBuildIndexes = new int[rows * columns][];
                    
                    GetIndexFromCell = (worldGridCell) =>
                    {
                        // Example on a grid of 3 rows by 4 columns: row 2, column 3 gives (2 - 1)
                        // * 4 + (3 - 1) = 6; the layer is ignored in 2D.
                        return (worldGridCell.row - 1) * columns + (worldGridCell.column - 1);
                    };
                }
                else
                {
                    layers = worldGrid.Layers;
                    int rowsXColumns = columns * rows;

                    sceneBuildIndexes = new int[rowsXColumns * layers][];

                    GetIndexFromCell = (worldGridCell) =>
                    {
                        // Each layer adds a full block of rows times columns: with 3 rows and 4
                        // columns, row 2, column 3, layer 2 gives 6 + 12 = 18.
                        return (worldGridCell.row - 1) * columns + (worldGridCell.column - 1) + (rowsXColumns * (worldGridCell.layer - 1));
                    };
                }


                // With chunking, each non-empty cell gets as many slots as the LOD details report
                // for it; without chunking it gets one slot, so chunk 1 is then the only valid
                // chunk number.
                if (lodDetails.UtilizesCellChunking)
                {
                    for (int i = 0; i < sceneBuildIndexes.Length; i++)
                    {
                        if (!worldGrid.IsCellEmpty(i))
                            sceneBuildIndexes[i] = new int[lodDetails.GetCellChunksUsingArrayIndex(i)];
                    }
                }
                else
                {
                    for (int i = 0; i < sceneBuildIndexes.Length; i++)
                    {
                        if (!worldGrid.IsCellEmpty(i))
                            sceneBuildIndexes[i] = new int[1];
                    }
                }
            }

            /// <summary>
            /// Expects a non-empty cell and a chunk number from 1 to that cell's chunk count; an
            /// empty cell's null row or an out-of-range chunk throws.
            /// </summary>
            internal int GetBuildIndex(Cell worldGridCell, int chunkIndex)
            {
                int sceneIndex = GetIndexFromCell(worldGridCell);

                // chunkIndex must be subtracted by one,
                // because cell chunks are stored at an index
                // 1 less than their chunk index/
                // For example, where the chunk number is 1,
                // the chunk is stored at scenesInCell[0].
                return sceneBuildIndexes[sceneIndex][chunkIndex - 1];
            }

            /// <summary>
            /// Fills every non-empty cell's slots. For each cell and chunk it takes the scene name
            /// from the cell string, finds that name's sorted position, and reads the build index
            /// at the same position in the parallel array. The ordering only decides the order in
            /// which the loops visit cells.
            /// </summary>
            internal void BuildLookupTable(string[] sortedSceneNames, int[] sortedBuildIndexes, ICellString cellString)
            {
                // The cast requires the concrete CellString type; any other ICellString
                // implementation throws an InvalidCastException here.
                CellStringOrdering ordering =
                    ((CellString)cellString).GetCellStringOrdering();

                int lastFoundSortedIndex = -1;

                // The Invalid ordering walks layer, row and column and fills the rows inline, with
                // the same steps per chunk as GetSortedIndexOfCell.
                if (ordering == CellStringOrdering.Invalid)
                {
                    for (int layer = 1; layer <= layers; layer++)
                    {
                        for (int row = 1; row <= rows; row++)
                        {
                            for (int column = 1; column <= columns; column++)
                            {
                                Cell cell = new Cell(row, column, layer);

                                int tableIndex = GetIndexFromCell(cell);
                                int[] tableRow = sceneBuildIndexes[tableIndex];

                                if (tableRow == null)
                                    continue;

                                // Chunks are held is an array in which chunk
                                // number a chunk contain is its index in the
                                // array, minus one. For example, where the chunk
                                // number is 1, the chunk is stored at index
                                // [chunkNumber - 1], which is a valid index.
                                for (int chunk = 0; chunk < tableRow.Length; chunk++)
                                {
                                    int chunkIndex = chunk + 1;

                                    cellString.MatchStringToCell(cell, chunkIndex);

                                    string sceneName = cellString.String;
                                    // A name missing from the build makes FindSortedIndexOfScene
                                    // throw, which stops the build partway and leaves the table
                                    // marked as not built.
                                    tableRow[chunk] = sortedBuildIndexes[FindSortedIndexOfScene(sortedSceneNames, sceneName)];
                                }
                            }
                        }
                    }
                }
                else if (ordering == CellStringOrdering.Row_Column)
                {
                    // The two-part orderings pass layer 1 only, so on a 3D grid they fill only its
                    // first layer.
                    for (int row = 1; row <= rows; row++)
                    {
                        for (int column = 1; column <= columns; column++)
                        {
                            lastFoundSortedIndex = GetSortedIndexOfCell(sortedSceneNames, sortedBuildIndexes,
                                cellString, row, column, 1, lastFoundSortedIndex);
                        }
                    }
                }
                else if (ordering == CellStringOrdering.Column_Row)
                {
                    for (int column = 1; column <= columns; column++)
                    {
                        for (int row = 1; row <= rows; row++)
                        {
                            lastFoundSortedIndex = GetSortedIndexOfCell(sortedSceneNames, sortedBuildIndexes,
                                cellString, row, column, 1, lastFoundSortedIndex);
                        }
                    }
                }
                else if (ordering == CellStringOrdering.Layer_Row_Column)
                {
                    // The three-part orderings visit every layer, with loops nested in the named
                    // order, outermost first.
                    for (int layer = 1; layer <= layers; layer++)
                    {
                        for (int row = 1; row <= rows; row++)
                        {
                            for (int column = 1; column <= columns; column++)
                            {
                                lastFoundSortedIndex = GetSortedIndexOfCell(sortedSceneNames, sortedBuildIndexes,
                                    cellString, row, column, layer, lastFoundSortedIndex);
                            }
                        }
                    }
                }
                else if (ordering == CellStringOrdering.Layer_Column_Row)
                {
                    for (int layer = 1; layer <= layers; layer++)
                    {
                        for (int column = 1; column <= columns; column++)
                        {
                            for (int row = 1; row <= rows; row++)
                            {
                                lastFoundSortedIndex = GetSortedIndexOfCell(sortedSceneNames, sortedBuildIndexes,
                                    cellString, row, column, layer, lastFoundSortedIndex);
                            }
                        }
                    }
                }
                else if (ordering == CellStringOrdering.Row_Column_Layer)
                {
                    for (int row = 1; row <= rows; row++)
                    {
                        for (int column = 1; column <= columns; column++)
                        {
                            for (int layer = 1; layer <= layers; layer++)
                            {
                                lastFoundSortedIndex = GetSortedIndexOfCell(sortedSceneNames, sortedBuildIndexes,
                                    cellString, row, column, layer, lastFoundSortedIndex);
                            }
                        }
                    }
                }
                else if (ordering == CellStringOrdering.Column_Row_Layer)
                {
                    for (int column = 1; column <= columns; column++)
                    {
                        for (int row = 1; row <= rows; row++)
                        {
                            for (int layer = 1; layer <= layers; layer++)
                            {
                                lastFoundSortedIndex = GetSortedIndexOfCell(sortedSceneNames, sortedBuildIndexes,
                                    cellString, row, column, layer, lastFoundSortedIndex);
                            }
                        }
                    }
                }
                else if (ordering == CellStringOrdering.Row_Layer_Column)
                {
                    for (int row = 1; row <= rows; row++)
                    {
                        for (int layer = 1; layer <= layers; layer++)
                        {
                            for (int column = 1; column <= columns; column++)
                            {
                                lastFoundSortedIndex = GetSortedIndexOfCell(sortedSceneNames, sortedBuildIndexes,
                                    cellString, row, column, layer, lastFoundSortedIndex);
                            }
                        }
                    }
                }
                else
                { // (ordering == CellStringOrdering.Column_Layer_Row)
                    for (int column = 1; column <= columns; column++)
                    {
                        for (int layer = 1; layer <= layers; layer++)
                        {
                            for (int row = 1; row <= rows; row++)
                            {
                                lastFoundSortedIndex = GetSortedIndexOfCell(sortedSceneNames, sortedBuildIndexes,
                                    cellString, row, column, layer, lastFoundSortedIndex);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Fills one cell's slots the same way the Invalid branch does and leaves empty cells
            /// untouched.
            /// </summary>
            int GetSortedIndexOfCell(string[] sortedSceneNames, int[] sortedBuildIndexes,
               ICellString cellString, int row, int column, int layer, int previouslyFoundIndex)
            {
                Cell cell = new Cell(row, column, layer);

                int tableIndex = GetIndexFromCell(cell);
                int[] tableRow = sceneBuildIndexes[tableIndex];

                if (tableRow == null) // If no scene is at this location
                    return -1;

                // Chunks are held is an array in which chunk
                // number a chunk contain is its index in the
                // array, minus one. For example, where the chunk
                // number is 1, the chunk is stored at index
                // [chunkNumber - 1], which is a valid index.
                for (int chunk = 0; chunk < tableRow.Length; chunk++)
                {
                    // Chunk Index, unlike chunk, is a number that corresponds
                    // to the chunk number of a cell. For example, the first
                    // chunk of each cell would have a chunk number of 1, not 0.
                    int chunkIndex = chunk + 1;

                    // The name is read from cellString.String right after matching, so the match
                    // has to come first.
                    cellString.MatchStringToCell(cell, chunkIndex);

                    string sceneName = cellString.String;
                    int sortedSceneIndex = FindSortedIndexOfScene(sortedSceneNames, sceneName);

                    tableRow[chunk] = sortedBuildIndexes[sortedSceneIndex];
                }

                return -1;
            }

            /// <summary>
            /// This binary search works only because sortedSceneNames was sorted with the same
            /// string.CompareTo used here. Example with A, B, C when looking for C: the middle
            /// index 1 holds B, C is greater so the range becomes 2 to 2, and index 2 matches.
            /// </summary>
            int FindSortedIndexOfScene(string[] sortedSceneNames, string sceneName)
            {
                // Perform a binary search on sortedSceneNames.
                int firstIndex = 0, lastIndex = sortedSceneNames.Length - 1;

                while (firstIndex <= lastIndex)
                {
                    int currentIndex = (firstIndex + lastIndex) / 2;
                    int comparisonValue = sceneName.CompareTo(sortedSceneNames[currentIndex]);

                    if (comparisonValue == 0)
                        return currentIndex;
                    else if (comparisonValue > 0)
                        firstIndex = currentIndex + 1;
                    else
                        lastIndex = currentIndex - 1;
                }
                
                // Reached when the range is empty; the name from the cell string must compare
                // equal, under string.CompareTo, to a build file name with its folders and
                // extension stripped.
                throw new SceneNotFoundException("Could not find the scene " + sceneName +
                    ". Either the name is incorrect or the scene has not been added to the Build Settings" +
                    " (or it is disabled in build settings).");
            }
        }

        /// <summary>
        /// Carries one chunk request from registration to attachment: chunkIndex and worldCell are
        /// set before the load, and OnSceneLoaded sets rootObjectOfScene.
        /// </summary>
        class LoadingScene
        {
            public int chunkIndex;
            public IAttachableWorldCell worldCell;
            public GameObject rootObjectOfScene;
        }
        #endregion
    }
}

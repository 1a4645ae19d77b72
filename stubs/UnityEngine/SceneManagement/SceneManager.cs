// A plain stand-in for the Unity engine, not the engine: loads the scenes registered in the
// "build settings" (EngineHost.AddSceneToBuildSettings) and unloads them. Requests are carried out
// by EngineHost.RunFrame: LoadScene on the next frame; LoadSceneAsync reaches progress 0.9 after
// two frames, then activates when allowSceneActivation is true and every load asked for before
// it has activated; UnloadSceneAsync on the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        const int FramesToLoad = 2;

        sealed class BuildScene
        {
            internal string name;
            internal Action<GameObject> fillRoot;
        }

        sealed class PendingLoad
        {
            internal int buildIndex;
            internal LoadSceneMode mode;
            internal AsyncOperation operation;
            internal bool isAsync;
        }

        sealed class PendingUnload
        {
            internal SceneData scene;
            internal AsyncOperation operation;
        }

        static readonly List<BuildScene> buildScenes = new List<BuildScene>();
        static readonly Dictionary<int, SceneData> scenes = new Dictionary<int, SceneData>();
        static readonly List<SceneData> loadedScenes = new List<SceneData>();
        static readonly List<PendingLoad> pendingLoads = new List<PendingLoad>();
        static readonly List<PendingUnload> pendingUnloads = new List<PendingUnload>();
        static SceneData activeScene;
        static SceneData sceneBeingLoaded;

        /// <summary>Raised when a scene has been loaded and its objects created.</summary>
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCountInBuildSettings
        {
            get { return buildScenes.Count; }
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Request(sceneBuildIndex, mode, false);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            return Request(sceneBuildIndex, mode, true);
        }

        /// <summary>Destroys what is left in the scene on the next frame. Null if the scene is not loaded.</summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            SceneData data = GetSceneData(scene.handle);
            // Unity refuses to unload the last loaded scene. This check lets it through, and
            // Unload then puts a new Untitled scene in its place as the active scene.
            if (data == null || !data.isLoaded || data.unloadRequested)
                return null;

            data.unloadRequested = true;
            AsyncOperation operation = new AsyncOperation();
            pendingUnloads.Add(new PendingUnload { scene = data, operation = operation });
            return operation;
        }

        /// <summary>Moves a root object, with its children, into another loaded scene.</summary>
        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go == null)
                throw new ArgumentException("The GameObject is null or destroyed.");
            if (!(go.transform.parent is null))
                throw new ArgumentException("Only root GameObjects can be moved to another scene.");
            SceneData data = GetSceneData(scene.handle);
            if (data == null || !data.isLoaded)
                throw new ArgumentException("The scene is not loaded.");
            go.MoveToScene(data);
        }

        #region Engine internals
        internal static SceneData SceneForNewObjects
        {
            get { return sceneBeingLoaded ?? activeScene; }
        }

        internal static SceneData GetSceneData(int handle)
        {
            SceneData data;
            return scenes.TryGetValue(handle, out data) ? data : null;
        }

        internal static string GetBuildSceneName(int buildIndex)
        {
            return buildIndex >= 0 && buildIndex < buildScenes.Count ? buildScenes[buildIndex].name : null;
        }

        internal static int AddBuildScene(string name, Action<GameObject> fillRoot)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("A scene needs a name.");
            if (BuildIndexOf(name) >= 0)
                throw new ArgumentException("A scene named " + name + " is already in the build settings.");
            buildScenes.Add(new BuildScene { name = name, fillRoot = fillRoot });
            return buildScenes.Count - 1;
        }

        /// <summary>Carries out the unloads and loads asked for before this frame.</summary>
        internal static void ProcessFrame()
        {
            PendingUnload[] unloads = pendingUnloads.ToArray();
            pendingUnloads.Clear();
            foreach (PendingUnload unload in unloads)
            {
                Unload(unload.scene);
                unload.operation.Complete();
            }

            bool earlierLoadWaiting = false;
            foreach (PendingLoad load in pendingLoads.ToArray())
            {
                if (load.isAsync)
                {
                    AsyncOperation operation = load.operation;
                    if (operation.framesLoading < FramesToLoad)
                    {
                        operation.framesLoading++;
                        operation.progress = 0.9f * operation.framesLoading / FramesToLoad;
                    }
                    if (earlierLoadWaiting || operation.framesLoading < FramesToLoad || !operation.allowSceneActivation)
                    {
                        earlierLoadWaiting = true;
                        continue;
                    }
                }
                pendingLoads.Remove(load);
                Activate(load);
            }
        }

        internal static void ResetState()
        {
            buildScenes.Clear();
            scenes.Clear();
            loadedScenes.Clear();
            pendingLoads.Clear();
            pendingUnloads.Clear();
            sceneLoaded = null;
            sceneBeingLoaded = null;
            activeScene = AddLoadedScene("Untitled", -1);
        }

        static SceneManager()
        {
            // A Unity player starts with the scene at build index 0 loaded. This stub starts with
            // one empty Untitled scene, with build index -1, and loads nothing until asked.
            activeScene = AddLoadedScene("Untitled", -1);
        }

        static int BuildIndexOf(string sceneName)
        {
            return buildScenes.FindIndex(scene => scene.name == sceneName);
        }

        static AsyncOperation Request(int buildIndex, LoadSceneMode mode, bool isAsync)
        {
            if (buildIndex < 0 || buildIndex >= buildScenes.Count)
            {
                Debug.LogError("Scene with build index " + buildIndex + " couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            PendingLoad load = new PendingLoad { buildIndex = buildIndex, mode = mode, isAsync = isAsync };
            if (isAsync)
                load.operation = new AsyncOperation();
            pendingLoads.Add(load);
            return load.operation;
        }

        static SceneData AddLoadedScene(string name, int buildIndex)
        {
            SceneData data = new SceneData(name, buildIndex);
            data.isLoaded = true;
            scenes.Add(data.handle, data);
            loadedScenes.Add(data);
            return data;
        }

        /// <summary>
        /// Creates the scene: one root object named after it, which the host's callback may fill.
        /// </summary>
        static void Activate(PendingLoad load)
        {
            BuildScene buildScene = buildScenes[load.buildIndex];
            if (load.mode == LoadSceneMode.Single)
            {
                foreach (SceneData loaded in loadedScenes.ToArray())
                    Unload(loaded);
            }

            SceneData data = AddLoadedScene(buildScene.name, load.buildIndex);
            if (load.mode == LoadSceneMode.Single)
                activeScene = data;

            sceneBeingLoaded = data;
            try
            {
                GameObject root = new GameObject(buildScene.name);
                if (buildScene.fillRoot != null)
                    buildScene.fillRoot(root);
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
            finally
            {
                sceneBeingLoaded = null;
            }

            if (load.operation != null)
                load.operation.Complete();

            Action<Scene, LoadSceneMode> handlers = sceneLoaded;
            if (handlers == null)
                return;
            foreach (Action<Scene, LoadSceneMode> handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(new Scene(data.handle), load.mode);
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                }
            }
        }

        static void Unload(SceneData data)
        {
            if (!data.isLoaded)
                return;
            foreach (GameObject gameObject in GameObject.all.ToArray())
            {
                if (gameObject.sceneData == data && gameObject.transform.parent is null)
                    Object.Destroy(gameObject);
            }
            data.isLoaded = false;
            loadedScenes.Remove(data);
            if (activeScene == data)
                activeScene = loadedScenes.Count > 0 ? loadedScenes[0] : AddLoadedScene("Untitled", -1);
        }
        #endregion
    }
}

// A plain stand-in for the Unity engine, not the engine: a handle to a scene, and how to load one.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene : IEquatable<Scene>
    {
        readonly int sceneHandle;

        internal Scene(int handle)
        {
            sceneHandle = handle;
        }

        internal SceneData Data
        {
            get { return SceneManager.GetSceneData(sceneHandle); }
        }

        public int handle
        {
            get { return sceneHandle; }
        }

        public string name
        {
            get { return Data?.name; }
        }

        public int buildIndex
        {
            get { return Data == null ? -1 : Data.buildIndex; }
        }

        /// <summary>Clears the list and fills it with the scene's objects that have no parent.</summary>
        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            SceneData data = Data;
            if (data == null || !data.isLoaded)
                throw new ArgumentException("The scene is not loaded.");

            rootGameObjects.Clear();
            foreach (GameObject gameObject in GameObject.all)
            {
                if (gameObject.sceneData == data && gameObject.transform.parent is null)
                    rootGameObjects.Add(gameObject);
            }
        }

        public static bool operator ==(Scene a, Scene b)
        {
            return a.sceneHandle == b.sceneHandle;
        }

        public static bool operator !=(Scene a, Scene b)
        {
            return a.sceneHandle != b.sceneHandle;
        }

        public bool Equals(Scene other)
        {
            return sceneHandle == other.sceneHandle;
        }

        public override bool Equals(object other)
        {
            return other is Scene scene && Equals(scene);
        }

        public override int GetHashCode()
        {
            return sceneHandle;
        }
    }
}

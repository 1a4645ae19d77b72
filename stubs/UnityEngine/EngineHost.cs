// A plain stand-in for the Unity engine, not the engine: the host's side of it, i.e. what the
// editor and player do around the scripts: scenes in the build settings, running frames,
// settings, and a reset so tests start from nothing.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        public const float DefaultFrameDuration = 1f / 60f;

        internal static readonly List<string> loggedErrors = new List<string>();
        static string persistentDataPath = Path.Combine(Path.GetTempPath(), "UnityEngineStandIn", "PersistentData");

        /// <summary>Seconds each frame lasts in Time (default 1/60). Kept by Reset.</summary>
        public static float FrameDuration { get; set; } = DefaultFrameDuration;

        /// <summary>
        /// The folder behind Application.persistentDataPath (default: a folder under the system
        /// temp path). Setting it drops the PlayerPrefs held in memory, so they are read again from
        /// the new folder. Kept by Reset.
        /// </summary>
        public static string PersistentDataPath
        {
            get { return persistentDataPath; }
            set
            {
                persistentDataPath = value;
                PlayerPrefs.ForgetMemory();
            }
        }

        /// <summary>Every message given to Debug.LogError (including exceptions thrown by script messages) since the last Reset.</summary>
        public static IReadOnlyList<string> LoggedErrors
        {
            get { return loggedErrors; }
        }

        /// <summary>
        /// Adds a scene to the build settings and returns its build index. Loading it creates one
        /// root GameObject named after the scene; fillRoot, if given, is then called with it (to add
        /// a Renderer or Terrain, children, a position...).
        /// </summary>
        public static int AddSceneToBuildSettings(string name, Action<GameObject> fillRoot = null)
        {
            return SceneManager.AddBuildScene(name, fillRoot);
        }

        /// <summary>
        /// Runs one frame: scene unloads and loads asked for earlier, Start on active, enabled
        /// behaviours not yet started, then FixedUpdate (fixedUpdates times: 0 for a frame shorter
        /// than the fixed time step), Update and LateUpdate on active, enabled, started behaviours,
        /// then Time moves on by FrameDuration.
        /// </summary>
        public static void RunFrame(int fixedUpdates = 1)
        {
            Time.BeginFrame(FrameDuration);
            SceneManager.ProcessFrame();

            foreach (MonoBehaviour behaviour in MonoBehaviour.all.ToArray())
            {
                if (!behaviour.destroyed && behaviour.enabled && behaviour.awakened && !behaviour.started && behaviour.gameObject.activeInHierarchy)
                {
                    behaviour.started = true;
                    MessageDispatcher.Send(behaviour, "Start");
                }
            }
            for (int i = 0; i < fixedUpdates; i++)
                SendToActive("FixedUpdate");
            SendToActive("Update");
            SendToActive("LateUpdate");

            Time.EndFrame();
        }

        /// <summary>
        /// Forgets every object (no messages are called), every scene and the build settings, pending
        /// loads, sceneLoaded handlers, the PlayerPrefs held in memory (not the saved file), time and
        /// logged errors. FrameDuration and PersistentDataPath are kept.
        /// </summary>
        public static void Reset()
        {
            GameObject.ForgetAll();
            SceneManager.ResetState();
            PlayerPrefs.ForgetMemory();
            Application.backgroundLoadingPriority = ThreadPriority.Normal;
            Time.ResetTime();
            lock (loggedErrors)
                loggedErrors.Clear();
        }

        static void SendToActive(string message)
        {
            foreach (MonoBehaviour behaviour in MonoBehaviour.all.ToArray())
            {
                if (!behaviour.destroyed && behaviour.enabled && behaviour.started && behaviour.gameObject.activeInHierarchy)
                    MessageDispatcher.Send(behaviour, message);
            }
        }
    }
}

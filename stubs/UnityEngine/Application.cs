// A plain stand-in for the Unity engine, not the engine: application-wide settings.
using System.IO;

namespace UnityEngine
{
    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4
    }

    public static class Application
    {
        /// <summary>A folder for saved data (EngineHost.PersistentDataPath); created when read.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = EngineHost.PersistentDataPath;
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
    }
}

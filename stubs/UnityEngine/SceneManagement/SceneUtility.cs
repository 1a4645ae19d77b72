// A plain stand-in for the Unity engine, not the engine: paths of the scenes in the build settings.
namespace UnityEngine.SceneManagement
{
    public static class SceneUtility
    {
        /// <summary>"Assets/Scenes/NAME.unity" for a registered scene, "" for any other index.</summary>
        public static string GetScenePathByBuildIndex(int buildIndex)
        {
            string name = SceneManager.GetBuildSceneName(buildIndex);
            return name == null ? "" : "Assets/Scenes/" + name + ".unity";
        }
    }
}

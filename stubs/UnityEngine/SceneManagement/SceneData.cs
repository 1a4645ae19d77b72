// A plain stand-in for the Unity engine, not the engine: what the stand-in knows of one loaded
// scene (a Scene is only a handle to it).
namespace UnityEngine.SceneManagement
{
    internal sealed class SceneData
    {
        static int nextHandle = 1;

        internal readonly int handle = nextHandle++;
        internal readonly string name;
        internal readonly int buildIndex;
        internal bool isLoaded;
        internal bool unloadRequested;

        internal SceneData(string name, int buildIndex)
        {
            this.name = name;
            this.buildIndex = buildIndex;
        }
    }
}

// A plain stand-in for the Unity engine, not the engine: what coroutines yield, and the
// operations (scene loads and unloads, asset unloads) that finish over frames.
namespace UnityEngine
{
    public class YieldInstruction
    {
        public YieldInstruction() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>Frames a scene load has been loading (progress is 0.9 after two).</summary>
        internal int framesLoading;

        internal AsyncOperation() { }

        public bool isDone { get; private set; }

        /// <summary>0 to 0.9 while loading; 1 when done.</summary>
        public float progress { get; internal set; }

        /// <summary>While false, a scene load holds at progress 0.9 and is not activated.</summary>
        public bool allowSceneActivation { get; set; } = true;

        internal void Complete()
        {
            progress = 1f;
            isDone = true;
        }
    }
}

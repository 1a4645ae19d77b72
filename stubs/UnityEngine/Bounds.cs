// A plain stand-in for the Unity engine, not the engine: an axis-aligned box (only made, never read).
namespace UnityEngine
{
    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size)
        {
        }
    }
}

// A plain stand-in for the Unity engine, not the engine: a rotation (only stored, never applied).
namespace UnityEngine
{
    public struct Quaternion
    {
    }
}

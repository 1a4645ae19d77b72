// A plain stand-in for the Unity engine, not the engine: an axis-aligned box.
namespace UnityEngine
{
    public struct Bounds
    {
        Vector3 boxCenter;
        Vector3 boxExtents;

        public Bounds(Vector3 center, Vector3 size)
        {
            boxCenter = center;
            boxExtents = size * 0.5f;
        }

        public Vector3 center
        {
            get { return boxCenter; }
        }

        public Vector3 size
        {
            get { return boxExtents * 2f; }
        }

        public Vector3 extents
        {
            get { return boxExtents; }
        }

        public Vector3 min
        {
            get { return boxCenter - boxExtents; }
        }

        public Vector3 max
        {
            get { return boxCenter + boxExtents; }
        }
    }
}

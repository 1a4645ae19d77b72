// A plain stand-in for the Unity engine, not the engine: a set of shader property values.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, float> floats = new Dictionary<int, float>();

        public void SetFloat(int nameID, float value)
        {
            floats[nameID] = value;
        }

        /// <summary>The value set for the property, or 0 when none is.</summary>
        public float GetFloat(int nameID)
        {
            float value;
            return floats.TryGetValue(nameID, out value) ? value : 0f;
        }

        public void Clear()
        {
            floats.Clear();
        }
    }
}

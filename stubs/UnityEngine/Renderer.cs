// A plain stand-in for the Unity engine, not the engine: something drawn, holding the shader
// property values set on it through a MaterialPropertyBlock.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();

        /// <summary>Replaces the block's values with this renderer's values.</summary>
        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.Clear();
            foreach (KeyValuePair<int, float> pair in floats)
                properties.SetFloat(pair.Key, pair.Value);
        }

        /// <summary>Replaces this renderer's values with the block's values.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            floats.Clear();
            foreach (KeyValuePair<int, float> pair in properties.floats)
                floats[pair.Key] = pair.Value;
        }
    }
}

// A plain stand-in for the Unity engine, not the engine: shader property names to ids.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        Shader() { }

        /// <summary>The same name always gives the same id.</summary>
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                int id;
                if (!ids.TryGetValue(name, out id))
                {
                    id = ids.Count + 1;
                    ids.Add(name, id);
                }
                return id;
            }
        }
    }
}

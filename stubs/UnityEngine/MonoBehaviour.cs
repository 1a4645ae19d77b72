// A plain stand-in for the Unity engine, not the engine: base of scripts. The frame loop
// (EngineHost.RunFrame) calls their private Awake/OnEnable/Start/FixedUpdate/Update/LateUpdate/
// OnDisable/OnDestroy methods.
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        /// <summary>Every live behaviour, in creation order.</summary>
        internal static readonly List<MonoBehaviour> all = new List<MonoBehaviour>();

        internal bool awakened;
        internal bool started;
    }
}

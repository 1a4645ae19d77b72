// A plain stand-in for the Unity engine, not the engine: a data object that lives outside scenes.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        /// <summary>Creates the object and calls its Awake and OnEnable methods, if it has them.</summary>
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T instance = (T)Activator.CreateInstance(typeof(T), true);
            MessageDispatcher.Send(instance, "Awake");
            MessageDispatcher.Send(instance, "OnEnable");
            return instance;
        }
    }
}

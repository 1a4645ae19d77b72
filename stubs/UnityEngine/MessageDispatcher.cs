// A plain stand-in for the Unity engine, not the engine: calls the private message methods
// (Awake, Start, Update, ...) that scripts declare, found by reflection and cached per type.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class MessageDispatcher
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>
        /// Calls the parameterless instance method of that name, if the type declares one. An
        /// exception thrown by it is logged as an error, as the engine does, and not passed on.
        /// </summary>
        internal static void Send(object target, string message)
        {
            MethodInfo method = Find(target.GetType(), message);
            if (method == null)
                return;
            try
            {
                method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException.ToString());
            }
        }

        static MethodInfo Find(Type type, string message)
        {
            MethodInfo method;
            if (cache.TryGetValue((type, message), out method))
                return method;

            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                method = t.GetMethod(message, flags, null, Type.EmptyTypes, null);
                if (method != null)
                    break;
            }
            cache[(type, message)] = method;
            return method;
        }
    }
}

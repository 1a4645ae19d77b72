// A plain stand-in for the Unity engine, not the engine: the log. Errors are also kept in
// EngineHost.LoggedErrors so a host can check them.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(Text(message));
        }

        public static void LogError(object message)
        {
            string text = Text(message);
            lock (EngineHost.loggedErrors)
                EngineHost.loggedErrors.Add(text);
            Console.Error.WriteLine("Error: " + text);
        }

        static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }
    }
}

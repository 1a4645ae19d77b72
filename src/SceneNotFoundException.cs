using System;

namespace DynamicLoadingKit
{
    /// <summary>
    /// Thrown when a scene a cell is named after is not among the scenes in the build settings
    /// (or is disabled there). The message gives the scene name that was looked for.
    /// </summary>
    public class SceneNotFoundException : Exception
    {
        public SceneNotFoundException(string message) : base(message) { }
    }
}

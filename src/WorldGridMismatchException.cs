using System;

namespace DynamicLoadingKit
{
    /// <summary>
    /// Thrown when the World Grid of a grid layer cannot be used with the World Grid of the base
    /// layer (Layer 1): a different dimensionality or plane, different cell sizes, or rows,
    /// columns or layers that do not line up. The message names the layer and the mismatch.
    /// </summary>
    public class WorldGridMismatchException : Exception
    {
        public WorldGridMismatchException(string message) : base(message) { }
    }
}

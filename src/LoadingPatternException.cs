using System;

namespace DynamicLoadingKit
{
    /// <summary>
    /// Thrown when a loading pattern's data cannot serve any cell, for example a pattern whose
    /// only cell pattern is null.
    /// </summary>
    public class LoadingPatternException : Exception
    {
        public LoadingPatternException(string message) : base(message) { }
    }
}

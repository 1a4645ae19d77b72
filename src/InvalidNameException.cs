using System;

namespace DynamicLoadingKit
{
    /// <summary>
    /// Thrown when a name cannot be used: a loading pattern name that is not in the repository,
    /// or a naming convention whose format cannot name the cells it is meant for. The message
    /// says which name and why.
    /// </summary>
    public class InvalidNameException : Exception
    {
        public InvalidNameException(string message) : base(message) { }
    }
}

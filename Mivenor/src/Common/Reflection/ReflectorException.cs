using System;

namespace Mivenor.Common.Reflection
{
    /// <summary>
    /// Raised when reflection cannot find what it was asked for.
    /// </summary>
    public class ReflectorException : Exception
    {
        public ReflectorException(string messageFormat, params string[] args) : base(string.Format(messageFormat, args)) { }
    }
}

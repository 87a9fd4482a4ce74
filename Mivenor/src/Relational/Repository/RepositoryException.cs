using System;

namespace Mivenor.Relational.Repository
{
    /// <summary>
    /// Raised by the repository for map and relationship problems it finds.
    /// </summary>
    public class RepositoryException : Exception
    {
        public RepositoryException(string messageFormat, params string[] messageArgs)
            : base(string.Format(messageFormat, messageArgs)) { }
    }
}

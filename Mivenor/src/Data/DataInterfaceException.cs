using System;

namespace Mivenor.Data
{
    /// <summary>
    /// Represents an exception that is raised when there is an error in the data query interface.
    /// </summary>
    public class DataInterfaceException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataInterfaceException"/> class.
        /// </summary>
        /// <param name="message">The exception's message.</param>
        public DataInterfaceException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataInterfaceException"/> class.
        /// </summary>
        /// <param name="innerException">The exception's inner exception.</param>
        /// <param name="message">The exception's message.</param>
        public DataInterfaceException(Exception innerException, string message)
            : base(message, innerException) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataInterfaceException"/> class.
        /// </summary>
        /// <param name="messageFormat">The exception's message format.</param>
        /// <param name="messageArgs">The arguments that will be formatted into the message.</param>
        public DataInterfaceException(string messageFormat, params string[] messageArgs)
            : base(string.Format(messageFormat, messageArgs)) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataInterfaceException"/> class.
        /// </summary>
        /// <param name="innerException">The exception's inner exception.</param>
        /// <param name="messageFormat">The exception's message format.</param>
        /// <param name="messageArgs">The arguments that will be formatted into the message.</param>
        public DataInterfaceException(Exception innerException, string messageFormat, params string[] messageArgs)
            : base(string.Format(messageFormat, messageArgs), innerException) { }
    }
}

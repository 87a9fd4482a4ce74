using System;

namespace Mivenor.Relational.Mapping.Index
{
    /// <summary>
    /// Exception raised by the mapping index.
    /// </summary>
    public class MapIndexException : Exception
    {
        protected string _message = "";
        protected Exception _innerException;

        /// <summary>
        /// Hides Exception.Message instead of overriding it, so the member read depends on the
        /// reference's static type. Both hold the same text here.
        /// </summary>
        public string Message
        {
            get
            {
                return this._message;
            }
        }

        /// <summary>
        /// Also hides the base member. Only the last constructor sets this field.
        /// </summary>
        public Exception InnerException
        {
            get
            {
                return this._innerException;
            }
        }

        /// <summary>
        /// Creates a MapIndexException with the given message.
        /// </summary>
        /// <param name="message">string: Value message sent to the exception class for passing back to the calling object.</param>
        public MapIndexException(string message) : base(message)
        {
            // A lone string binds to this overload rather than the params one, so braces in it are
            // kept as written.
            this._message = message;
        }

        /// <summary>
        /// Creates a MapIndexException with a formatted message.
        /// </summary>
        /// <param name="messageFormat">string: String format for exception message.</param>
        /// <param name="messageArgs">params string[]: Array of strings to apply to the message format.</param>
        public MapIndexException(string messageFormat, params string[] messageArgs)
            : base(string.Format(messageFormat, messageArgs))
        {
            // Formatted the same way as the base call. For example, "Map for {0} missing" with
            // "Order" gives "Map for Order missing". A placeholder with no matching argument
            // throws FormatException.
            this._message = string.Format(messageFormat, messageArgs);
        }

        /// <summary>
        /// Creates a MapIndexException with a formatted message and an inner exception.
        /// </summary>
        /// <param name="innerException">Exception: Inner exception formated with further information to pass through.</param>
        /// <param name="messageFormat">string: String format for exception message.</param>
        /// <param name="messageArgs">params string[]: Array of strings to apply to the message format.</param>
        public MapIndexException(Exception innerException, string messageFormat, params string[] messageArgs)
            : base(string.Format(messageFormat, messageArgs))
        {
            this._innerException = innerException;
            this._message = string.Format(messageFormat, messageArgs);
        }
    }
}

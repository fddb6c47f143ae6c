/*
 * An exception type with the three usual constructors: none, a message, or a message with an inner
 * exception as its cause.
 */
using System;

namespace BraneTec.Common.core.exceptions
{
    public class TokenContextUnknownException : Exception
    {
        public TokenContextUnknownException()
        {
        }

        public TokenContextUnknownException(string message)
            : base(message)
        {
        }

        public TokenContextUnknownException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

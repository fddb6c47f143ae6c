/*
 * An exception type with the three usual constructors: none, a message, or a message with an inner
 * exception kept as its cause.
 */
using System;

namespace BraneTec.Common.core.exceptions
{
    public class TokenCheckerDestinationUnknownException : Exception
    {
        public TokenCheckerDestinationUnknownException()
        {
        }

        public TokenCheckerDestinationUnknownException(string message)
            : base(message)
        {
        }

        public TokenCheckerDestinationUnknownException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

/*
 * Declares a bare exception type whose constructors pass their arguments unchanged to Exception.
 */
using System;

namespace BraneTec.Common.core.exceptions
{
    public class TokenFormatUnknownException : Exception
    {

        public TokenFormatUnknownException()
        {
        }

        public TokenFormatUnknownException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Wraps a lower-level exception so its details stay reachable through InnerException.
        /// </summary>
        public TokenFormatUnknownException(string message, Exception innerException)
            : base(message, innerException)
        {

        }

    }
}

/*
 * Declares an exception type that carries only what Exception carries, so catching it by type
 * separates this failure.
 */
using System;

namespace BraneTec.Common.core.exceptions
{
    public class SerialNumberFormatUnknownException : Exception
    {
        /// <summary>
        /// Without a message, Exception supplies its default text.
        /// </summary>
        public SerialNumberFormatUnknownException()
        {
        }

        public SerialNumberFormatUnknownException(string message)
            : base(message)
        {
        }

        public SerialNumberFormatUnknownException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

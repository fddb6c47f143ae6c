/*
 * Declares an exception type that adds no state of its own, so handlers can catch it by type
 * alone.
 */
using System;

namespace BraneTec.Common.core.exceptions
{
    public class NetworkUnreachableException : Exception
    {
        public NetworkUnreachableException()
        {
        }

        public NetworkUnreachableException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the causing exception reachable as InnerException.
        /// </summary>
        public NetworkUnreachableException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

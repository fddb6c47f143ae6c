using System;

namespace BraneTec.Common.core.exceptions
{
    public class NetworkUnreachableException : Exception
    {
        public NetworkUnreachableException()
        {
        }

        public NetworkUnreachableException(string e)
            : base(e)
        {
        }

        /// <summary>
        /// The second argument becomes InnerException, keeping the underlying failure and its stack
        /// trace.
        /// </summary>
        public NetworkUnreachableException(string em, Exception e)
            : base(em, e)
        {
        }
    }
}

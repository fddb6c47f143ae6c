using System;

namespace BraneTec.Common.core.exceptions
{
    public class SerialNumberFormatUnknownException : Exception
    {
        public SerialNumberFormatUnknownException()
        {
        }

        public SerialNumberFormatUnknownException(string e)
            : base(e)
        {
        }

        /// <summary>
        /// The second argument becomes InnerException, keeping the failure that triggered this one.
        /// </summary>
        public SerialNumberFormatUnknownException(string em, Exception e)
            : base(em, e)
        {
        }
    }
}

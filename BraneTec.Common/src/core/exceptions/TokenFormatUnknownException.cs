using System;

namespace BraneTec.Common.core.exceptions
{
    /// <summary>
    /// This type stores no token value, so it exposes only what the message text includes.
    /// </summary>
    public class TokenFormatUnknownException : Exception
    {

        public TokenFormatUnknownException()
        {
        }

        public TokenFormatUnknownException(string e)
            : base(e)
        {
        }

        public TokenFormatUnknownException(string e, Exception innerException)
            : base(e, innerException)
        {

        }

    }
}

using System;

namespace BraneTec.Common.core.exceptions
{
    public class TokenContextUnknownException : Exception
    {
        public TokenContextUnknownException()
        {
        }

        public TokenContextUnknownException(string e)
            : base(e)
        {
        }

        public TokenContextUnknownException(string e, Exception innerException)
            : base(e, innerException)
        {
        }
    }
}

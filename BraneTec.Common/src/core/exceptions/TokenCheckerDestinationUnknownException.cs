using System;

namespace BraneTec.Common.core.exceptions
{
    public class TokenCheckerDestinationUnknownException : Exception
    {
        public TokenCheckerDestinationUnknownException()
        {
        }

        public TokenCheckerDestinationUnknownException(string e)
            : base(e)
        {
        }

        public TokenCheckerDestinationUnknownException(string e, Exception innerException)
            : base(e, innerException)
        {
        }
    }
}

using System;
using System.Net;

namespace BraneTec.Common.core.events
{
    /// <summary>
    /// The HTTP status a web view reports to its page
    /// </summary>
    public class HttpStatusEventArgs : EventArgs
    {
        public HttpStatusEventArgs(HttpStatusCode code)
        {
            Code = code;
        }

        public HttpStatusCode Code { get; }
    }
}

/*
 * Pairs an HTTP status code with its reason phrase.
 */
using System.Net;

namespace BraneTec.Common.Models
{
    public class WsReturnInfo
    {
        public HttpStatusCode StatusCode { get; set; }

        public string ReasonPhrase { get; set; }
    }
}

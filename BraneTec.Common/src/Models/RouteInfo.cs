/*
 * Route, title, control set and service endpoint of one application view.
 */
namespace BraneTec.Common.Models
{
    public class RouteInfo
    {
        public string ApplicationRoute { get; set; }

        public string ApplicationTitle { get; set; }

        public string ControlSet { get; set; }

        public string ServiceUrl { get; set; }

        public string ServiceUrlParams { get; set; }
    }
}

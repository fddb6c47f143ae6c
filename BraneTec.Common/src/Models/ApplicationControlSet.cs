/*
 * Describes one application view the user may open: its route, titles, icon, control set, service
 * endpoint and UI visibility flags. UserIdentityStructure carries a list of these.
 */
using System;

namespace BraneTec.Common.Models
{
    public class ApplicationControlSet
    {
        public Guid Id { get; set; }

        public string ApplicationRoute { get; set; }

        public string ViewTitle { get; set; }

        public string ViewShortTitle { get; set; }

        public string ViewIconSource { get; set; }

        public int ViewIconType { get; set; }

        public string ViewIconHtmlColor { get; set; }

        /// <summary>
        /// Starts as an empty string rather than null, so it is non-null unless a caller assigns
        /// null.
        /// </summary>
        public string ControlSet { get; set; } = string.Empty;

        public string ServiceUrl { get; set; }

        public string ServiceUrlParams { get; set; }

        public bool IsVisible { get; set; }

        public bool IsWebUi { get; set; }

        public bool IsMobileUi { get; set; }

        public int PrintOrder { get; set; }
    }
}

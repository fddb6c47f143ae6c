using BraneTec.Common.Models;
using Xamarin.Forms;

namespace BraneTec.Common.Controls
{
    public class StackLayoutEx : StackLayout
    {
        /// <summary>
        /// Это тип widget-а
        /// </summary>
        public string ViewType { get; set; }

        /// <summary>
        /// Это тип дня, в котором размещен данный виджет
        /// </summary>
        public string DayType { get; set; }
    }
}

/*
 * Small state object for a schedule view: the selected date as a string, a holiday name that
 * starts empty, and a refresh flag.
 */
namespace BraneTec.Common.Models
{
    public class ScheduleViewJsInfo
    {
        public string SelectedDate { get; set; }

        public string HolidayName { get; set; } = string.Empty;

        public bool DoRefresh { get; set; }
    }
}

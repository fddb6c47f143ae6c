/*
 * Describes one calendar day: its name, position in the week, and holiday and weekend flags.
 */
namespace BraneTec.Common.Models
{
    public class ScheduleDayTemplate
    {
        public string DayName { get; set; }

        public int DayInWeek { get; set; }

        public bool IsHoliday { get; set; }

        public string HolidayName { get; set; }
        
        public bool IsWeekEnd { get; set; }
    }
}

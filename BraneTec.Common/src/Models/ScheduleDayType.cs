/*
 * Four kinds of scheduled day, valued 0 to 3 with Undefined last.
 */
namespace BraneTec.Common.Models
{
    public enum ScheduleDayType
    {
        Shift,
        DayOff,
        Absence,
        Undefined
    }
}

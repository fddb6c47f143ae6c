/*
 * Kinds of day in a schedule: activity, absence, overtime, day off.
 */
namespace BraneTec.Common.core.events
{
    public enum ActivityDayType
    {
        Activity,
        Absence,
        Overtime,
        DayOff
    }
}

/*
 * Five date units, valued 0 for Day through 4 for Quoter.
 */
namespace BraneTec.Common.Models
{
    public enum SwipeDateTimeUnitType
    {
        Day, Week, Month, Year, Quoter
    }
}

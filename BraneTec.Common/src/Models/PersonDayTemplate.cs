/*
 * Holds one person's schedule day: identity and team codes, names, shift times, shift category
 * text and colors, day type and the list of activity blocks.
 */
using System;
using System.Collections.Generic;

namespace BraneTec.Common.Models
{
    public class PersonDayTemplate
    {
        public Guid TalmevikPersonId { get; set; }

        public Guid Team { get; set; } = Guid.Empty;

        public Guid TeamCode { get; set; }

        public Guid PersonCode { get; set; } 

        public string AdAccount { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string MiddleName { get; set; }

        public bool IsSelf { get; set; }

        public DateTime ShiftStartTime { get; set; }

        public DateTime ShiftEndTime { get; set; }

        public string ShiftCategoryDescription { get; set; }

        public string ShiftCategoryShortName { get; set; }

        /// <summary>
        /// New instances default to white background and black text colors, so the two color
        /// strings start non-null.
        /// </summary>
        public string ShiftCategoryDisplayColorHtml { get; set; } = "#fff";

        public string ShiftCategoryTextColorHtml { get; set; } = "#000";

        public ScheduleDayType DayType { get; set; } = ScheduleDayType.Undefined;

        /// <summary>
        /// Depends only on ShiftCategoryShortName and not on DayType. A null, empty or
        /// whitespace-only short name makes the day undefined even when DayType is set.
        /// </summary>
        public bool IsUndefinedDay => string.IsNullOrWhiteSpace(ShiftCategoryShortName);

        /// <summary>
        /// Starts as an empty list, so callers can add blocks without a null check unless the list
        /// is replaced with null.
        /// </summary>
        public List<ActivityDayTemplate> ActivityDay { get; set; } = new List<ActivityDayTemplate>();
    }
}

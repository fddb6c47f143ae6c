/*
 * Holds one activity block inside a person's schedule day: its time span, display position and
 * size, colors, type and time-accounting flags. Position and size are kept both as strings (Top,
 * Bottom, Height, Left, Width) and as the doubles DLeft and DWidth, and nothing in this class
 * keeps the two forms in step. PersonDayTemplate collects these blocks in its ActivityDay list.
 */
using System;
using BraneTec.Common.core.events;

namespace BraneTec.Common.Models
{
    public class ActivityDayTemplate
    {
        public int OrderIndex { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public string Top { get; set; }

        public string Bottom { get; set; }

        public string Height { get; set; }

        public string Left { get; set; }

        public string Width { get; set; }

        /// <summary>
        /// DLeft and DWidth are numeric twins of Left and Width; they are set separately and never
        /// computed from the strings.
        /// </summary>
        public double DLeft { get; set; }

        public double DWidth { get; set; }

        public string Name { get; set; }

        public ActivityDayType ActivityType { get; set; }

        public bool IsBaseActivity { get; set; }

        public bool IsOvertime { get; set; }

        /// <summary>
        /// Computed on every read from ActivityType. Each of the four named ActivityDayType cases
        /// maps to a fixed Russian label, and any other value falls to the default label.
        /// IsOvertime is not consulted, so IsOvertime = true with ActivityType = Activity still
        /// yields the Activity label.
        /// </summary>
        public string ActivityTypeDescription
        {
            get
            {
                string retval;
                switch (ActivityType)
                {
                    case ActivityDayType.Activity:
                        retval = "активность";
                        break;
                    case ActivityDayType.Absence:
                        retval = "отсутствие";
                        break;
                    case ActivityDayType.Overtime:
                        retval = "сверхурочное время";
                        break;
                    case ActivityDayType.DayOff:
                        retval = "выходной день";
                        break;
                    default:
                        retval = "не определен";
                        break;
                }
                return retval;
            }
        }

        public bool in_ready_time { get; set; }
        public bool in_contract_time { get; set; }
        public bool in_paid_time { get; set; }
        public bool in_work_time { get; set; }
        public bool requires_seat { get; set; }

        /// <summary>
        /// Read-only alias of in_ready_time: setting in_ready_time to true makes is_available true,
        /// and it has no setter of its own.
        /// </summary>
        public bool is_available => in_ready_time;

        public string Color { get; set; }

        public string BackgroundColor { get; set; }
    }
}

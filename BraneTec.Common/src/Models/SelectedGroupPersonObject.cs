/*
 * Carries the selected person, schedule day and team hierarchy as three encoded strings, and
 * exposes them as typed objects. Each typed getter decodes its string through the FromBase64
 * extension on every read. A null or empty string yields a new default object instead of calling
 * FromBase64. The getters never write anything back, so changes made to a returned object are lost
 * unless the caller encodes it again.
 */
using BraneTec.Common.core.extensions;

namespace BraneTec.Common.Models
{
    /// <summary>
    ///     Тип данных измененного пользователя
    /// </summary>
    public class SelectedGroupPersonObject
    {
        public string personData { get; set; }
        /// <summary>
        ///     Расписание
        /// </summary>
        public string scheduleData { get; set; }

        /// <summary>
        /// Because hierarchy starts as an empty string, a new instance returns a fresh
        /// RennovanSelectedHierarchy whose SelectedTeamCode is Guid.Empty.
        /// </summary>
        public RennovanSelectedHierarchy SelectedHierarchy
        {
            get
            {
                if (string.IsNullOrEmpty(hierarchy))
                {
                    return new RennovanSelectedHierarchy();
                }

                return hierarchy.FromBase64<RennovanSelectedHierarchy>();
            }
        }

        public ScheduleDayTemplate ScheduleDay
        {
            get
            {
                if (string.IsNullOrEmpty(scheduleData))
                {
                    return new ScheduleDayTemplate();
                }

                return scheduleData.FromBase64<ScheduleDayTemplate>();
            }
        }

        public PersonDayTemplate PersonDay
        {
            get
            {
                if (string.IsNullOrEmpty(personData))
                {
                    return new PersonDayTemplate();
                }

                return personData.FromBase64<PersonDayTemplate>();
            }
        }

        /// <summary>
        /// Defaults to empty, not null, so the empty check in SelectedHierarchy takes the default
        /// branch.
        /// </summary>
        public string hierarchy { get; set; } = string.Empty;

        public bool hasSelf { get; set; }
    }
}

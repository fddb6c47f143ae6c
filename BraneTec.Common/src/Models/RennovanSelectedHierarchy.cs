/*
 * Stores the selected team as a SQLite row keyed by SelectedTeamCode, which starts at Guid.Empty.
 */
using System;
using SQLite;

namespace BraneTec.Common.Models
{
    public class RennovanSelectedHierarchy
    {
        [PrimaryKey]
        public Guid SelectedTeamCode { get; set; } = Guid.Empty;

        public string SelectedTeamName { get; set; }

        public bool IsCompletedCall { get; set; }
    }
}

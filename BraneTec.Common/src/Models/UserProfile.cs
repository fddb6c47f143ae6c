/*
 * Stores the local user profile as a SQLite row keyed by PersonCode. It records the selected
 * person, the teams string, names, access code, last view and service URLs.
 */
using System;
using SQLite;

namespace BraneTec.Common.Models
{
    public class UserProfile
    {
        [PrimaryKey]
        public Guid PersonCode { get; set; } = Guid.Empty;

        public Guid SelectedPerson { get; set; } = Guid.Empty;

        /// <summary>
        /// Starts as the two-character string "{}" rather than null. HasSelf below starts as true.
        /// </summary>
        public string Teams { get; set; } = "{}";

        public bool IsTalmevik { get; set; }

        public bool HasSelf { get; set; } = true;

        public string SelectedAdAccount { get; set; }

        public string SelectedPersonName { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string MiddleName { get; set; }

        public string AccessCode { get; set; }

        public string LastView { get; set; }

        public string ServiceUrls { get; set; }
    }
}

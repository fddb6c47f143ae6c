/*
 * Basic person record with first, middle and last names plus the code and name of an organization
 * unit.
 */
using System;

namespace BraneTec.Common.Models
{
    public class PersonInfo
    {
        public string first_name { get; set; }

        public string middle_name { get; set; }

        public string last_name { get; set; }

        public Guid org_code { get; set; }

        public string org_name { get; set; }
    }
}

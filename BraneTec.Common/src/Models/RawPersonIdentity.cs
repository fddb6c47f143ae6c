/*
 * Flat person identity record, from names, employment dates and pay rate to organization and level
 * codes. UserIdentityStructure carries one as PersonIdentity. The Guid ids start at Guid.Empty,
 * and the DateTime fields are non-nullable, so unset dates read as DateTime.MinValue.
 */
using System;

namespace BraneTec.Common.Models
{
    public class RawPersonIdentity
    {
        public Guid id { get; set; } = Guid.Empty;

        public Guid pid { get; set; } = Guid.Empty;

        public string employment_number { get; set; }

        public string time_zone_code { get; set; }

        public string ad_account { get; set; }

        public string first_name { get; set; }

        public string middle_name { get; set; }

        public string last_name { get; set; }

        public DateTime terminate_date { get; set; }

        public string iin { get; set; }

        public string email { get; set; }

        public Guid org_id { get; set; }

        public DateTime employment_start_date { get; set; }

        public DateTime employment_end_date { get; set; }

        public int contract_code { get; set; }

        public Guid employee_level_code { get; set; }

        public string employee_level_name { get; set; }

        public string note { get; set; }

        public decimal hourly_pay_rate { get; set; }

        public bool is_talmevik { get; set; }
        
    }
}

/*
 * One application parameter entry for an app id and property tag, holding a string value or a byte
 * array value.
 */
using System;

namespace BraneTec.Common.Models
{
    public class ApplicationParameters
    {
        public Guid app_id { get; set; }

        public string property_tag { get; set; }

        public string str_value { get; set; }

        public byte[] bin_value { get; set; }
    }
}

/*
 * Holds the signed-in user's context: host and person ids, names, time zone, service URLs, PIN,
 * messaging context, authentication time, and device and screen details. Width, Height and
 * ScreenDensity are plain doubles with no unit set by this class. DateTime and numeric fields read
 * as their type defaults until they are assigned.
 */
using System;

namespace BraneTec.Common.Models
{
    public class UserContext
    {
        public Guid HostId { get; set; }

        public Guid PersonCode { get; set; }

        public bool IsTalmevik { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string MiddleName { get; set; }

        public string DefaultTimeZone { get; set; }

        public string ServiceUrls { get; set; }

        public string Pin { get; set; }

        public string MessagingContext { get; set; }

        public DateTime AuthTimestamp { get; set; }

        public string DeviceModel { get; set; }

        public string Manufacturer { get; set; }

        public string DeviceName { get; set; }

        public string OsVersion { get; set; }

        public string Platform { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public double ScreenDensity { get; set; }

        public int OrgStructureRequest { get; set; }

        public bool IsSignIn { get; set; }
    }
}

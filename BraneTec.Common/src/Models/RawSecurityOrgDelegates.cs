/*
 * Wraps a single organization group Guid delegated to a user.
 */
using System;

namespace BraneTec.Common.Models
{
    public class RawSecurityOrgDelegates
    {
        public Guid org_group { get; set; }
    }
}

/*
 * One role or access entry of a user, with type, template, segment, group and resource names plus
 * an access level.
 */
using System;

namespace BraneTec.Common.Models
{
    public class RawRoleBag
    {
        public Guid id { get; set; }

        public string type_name { get; set; }

        public string ft_description { get; set; }

        public string template_name { get; set; }

        public string segment_name { get; set; }

        public string group_name { get; set; }

        public string resource_ref { get; set; }

        public string sg_description { get; set; }

        public int access_level { get; set; }

        /// <summary>
        /// Checked together with resource_ref by UserIdentityStructure.CheckEnterpriseAdminRole.
        /// </summary>
        public bool reserved { get; set; }
    }
}

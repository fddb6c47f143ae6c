/*
 * Bundles a user's identity, roles, delegated org groups, application views and parameters with a
 * return code and message. Every list starts empty. The three role checks scan RoleBag with LINQ
 * Any, so an empty RoleBag makes each check false.
 */
using System.Collections.Generic;
using System.Linq;

namespace BraneTec.Common.Models
{
    public class UserIdentityStructure
    {
        public RawPersonIdentity PersonIdentity { get; set; } = new RawPersonIdentity();

        public List<RawRoleBag> RoleBag { get; set; } = new List<RawRoleBag>();

        public List<RawSecurityOrgDelegates> SecurityOrgDelegates { get; set; } = new List<RawSecurityOrgDelegates>();

        public List<ApplicationControlSet> ApplicationControlSets { get; set; } = new List<ApplicationControlSet>();

        public List<ApplicationParameters> ApplicationParameters { get; set; } = new List<ApplicationParameters>();

        /// <summary>
        /// A new instance starts with ReturnCode -100 and ReturnMessage "Ok" until a caller
        /// overwrites them.
        /// </summary>
        public int ReturnCode { get; set; } = -100;

        public string ReturnMessage { get; set; } = "Ok";

        /// <summary>
        /// This check needs both reserved = true and an exact resource_ref match. The two checks
        /// below match type_name only. Calling Equals on the literal keeps a null field from
        /// throwing, and the comparison is ordinal and case-sensitive.
        /// </summary>
        public bool CheckEnterpriseAdminRole => RoleBag.Any(f => f.reserved && "Res_Enterprise_Administrators".Equals(f.resource_ref));

        public bool CheckEnterpriseOrgStructureRole => RoleBag.Any(f => "Res_OrgstructureManagement".Equals(f.type_name));

        public bool CheckGroupScheduleUnpublishedViewRole => RoleBag.Any(f => "Res_EmployeePortalGroupUnpublishedViewSchedule".Equals(f.type_name));
    }
}

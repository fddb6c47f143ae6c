using BraneTec.Common.Models;

namespace BraneTec.Common.core.config
{
    public static class OrgStructureTreeType
    {
        /// <summary>
        /// Teams picked from the org-structure tree
        /// </summary>
        public const TreeType ORG_GROUP_TEAM = TreeType.Orgstructure;
    }
}

namespace BraneTec.Common.Models
{
    public enum TreeType
    {
        Undefined = -1,

        /// <summary>
        /// Дерево оргструктуры ответственности
        /// </summary>
        Orgstructure = 0,

        /// <summary>
        /// Дерево иерархии подчиненности
        /// </summary>
        Hierarchy = 1
    }
}

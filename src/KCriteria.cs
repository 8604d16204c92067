/*
 * Sort orders for Search, sent as their numeric values 0 to 3.
 */
namespace Elvomex
{
    public enum KCriteria
    {
        RelationalDescending,
        RelationalAscending,
        ChronologicalDescending,
        ChronologicalAscending
    }
}

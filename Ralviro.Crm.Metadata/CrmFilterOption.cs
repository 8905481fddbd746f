/*
 * Three-way filter choice; Ignore is zero, so it is the default.
 */
namespace Ralviro.Crm.Metadata
{
    public enum CrmFilterOption
    {
        Ignore = 0,
        Yes = 1,
        No = 2
    }
}

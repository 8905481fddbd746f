/*
 * Selects which entity property CrmEntityMetadataComparer sorts entities by.
 */
namespace Ralviro.Crm.Metadata
{
    public enum EntityMetadataField
    {
        Name = 0,
        DisplayName = 1,
        DisplayCollectionName = 2,
        EntityTypeCode = 3
    }
}

/*
 * Selects which attribute property CrmAttributeMetadataComparer sorts attributes by.
 */
namespace Ralviro.Crm.Metadata
{
    public enum AttributeMetadataField
    {
        Name = 0,
        DisplayName = 1
    }
}

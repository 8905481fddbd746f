// Stand-in for the CRM server's metadata web service proxy types: plain data classes holding only
// the members that the parts use, serializable with XmlSerializer for the metadata cache file.
using System;
using System.Xml.Serialization;

namespace Ralviro.Crm.Services.CrmMetadata3
{
    public class Metadata
    {
        public string Timestamp;
        public EntityMetadata[] Entities;
    }

    public enum OwnershipTypes
    {
        None,
        UserOwned,
        OrganizationOwned
    }

    public class SecurityPrivilege
    {
    }

    public class EntityMetadata
    {
        public AttributeMetadata[] Attributes;
        public string Name;
        public string DisplayName;
        public string DisplayCollectionName;
        public string PrimaryKey;
        public string PrimaryField;
        public string Description;
        public bool IsCustomEntity;
        public bool IsCustomizable;
        public int ObjectTypeCode;
        public OwnershipTypes OwnershipType;
        public SecurityPrivilege[] Privileges;
        public RelationshipMetadata[] ReferencesFrom;
        public RelationshipMetadata[] ReferencesTo;
        public string ReportViewName;
    }

    public class RelationshipMetadata
    {
        public string ReferencingAttribute;
        public string ReferencedEntity;
    }

    [Flags]
    public enum DisplayMasks
    {
        None = 0,
        PrimaryName = 1
    }

    public enum AttributeRequiredLevel
    {
        None,
        Required,
        ReadOnly
    }

    public enum AttributeType
    {
        Boolean,
        Customer,
        DateTime,
        Decimal,
        Float,
        Integer,
        Lookup,
        Money,
        Owner,
        PartyList,
        Picklist,
        PrimaryKey,
        State,
        Status,
        String,
        UniqueIdentifier
    }

    [XmlInclude(typeof(PicklistAttributeMetadata))]
    [XmlInclude(typeof(StatusAttributeMetadata))]
    [XmlInclude(typeof(StateAttributeMetadata))]
    [XmlInclude(typeof(StringAttributeMetadata))]
    [XmlInclude(typeof(IntegerAttributeMetadata))]
    [XmlInclude(typeof(FloatAttributeMetadata))]
    [XmlInclude(typeof(DecimalAttributeMetadata))]
    [XmlInclude(typeof(MoneyAttributeMetadata))]
    public class AttributeMetadata
    {
        public string Name;
        public string DisplayName;
        public bool IsCustomField;
        public object DefaultValue;
        public string AttributeOf;
        public string Description;
        public DisplayMasks DisplayMask;
        public AttributeRequiredLevel RequiredLevel;
        public AttributeType Type;
        public bool ValidForCreate;
        public bool ValidForRead;
        public bool ValidForUpdate;
    }

    public class Option
    {
        public int OptionValue;
        public string Description;
    }

    public class StatusOption : Option
    {
    }

    /// <summary>
    /// Describes picklist attributes and boolean attributes alike.
    /// </summary>
    public class PicklistAttributeMetadata : AttributeMetadata
    {
        public Option[] Options;
    }

    public class StatusAttributeMetadata : AttributeMetadata
    {
        public StatusOption[] Options;
    }

    public class StateAttributeMetadata : AttributeMetadata
    {
    }

    public class StringAttributeMetadata : AttributeMetadata
    {
        public int MaxLength;
    }

    public class IntegerAttributeMetadata : AttributeMetadata
    {
        public int MinValue;
        public int MaxValue;
    }

    public class FloatAttributeMetadata : AttributeMetadata
    {
        public double MinValue;
        public double MaxValue;
        public int Precision;
    }

    public class DecimalAttributeMetadata : AttributeMetadata
    {
        public decimal? MinValue;
        public decimal? MaxValue;
        public int Precision;
    }

    public class MoneyAttributeMetadata : AttributeMetadata
    {
        public double MinValue;
        public double MaxValue;
        public int Precision;
    }

    [Flags]
    public enum MetadataFlags
    {
        EntityOnly = 1,
        IncludeAttributes = 2,
        IncludeRelationships = 4,
        All = 7
    }
}

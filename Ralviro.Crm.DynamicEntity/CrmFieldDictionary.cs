/*
 * Holds an entity's fields keyed by field name and creates the right CrmField subclass for each
 * item added. Fields arrive in one of two ways. A loaded Property has its runtime type choose the
 * class, and its name must match attribute metadata on the owning entity. Bare attribute metadata
 * has its Type choose the class instead. Both paths end in the keyed Add, which sets a shared
 * modified flag, as the indexer setter does when it replaces a field. ToPropertyArray turns the
 * fields back into Property objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralviro.Crm.Metadata;
using Ralviro.Crm.Services.CrmData3;

namespace Ralviro.Crm.DynamicEntity
{
  public class CrmFieldDictionary : Dictionary<string, CrmField>
  {
    #region Fields

    /// <summary>
    /// Used only when building party list fields; the name lookup in Add(Property) uses the
    /// entity's own Metadata.Attributes instead.
    /// </summary>
    CrmMetadata _metadata;
    CrmDynamicEntity _entity;

    /// <summary>
    /// Set by every add or replace made through this class and never cleared here, so a dictionary
    /// filled by the property constructor starts out true.
    /// </summary>
    bool _isModified;

    #endregion

    #region Constructors

    public CrmFieldDictionary(CrmMetadata metadata, CrmDynamicEntity entity)
    {
      _metadata = metadata;
      _entity = entity;
    }

    /// <summary>
    /// A null array leaves the dictionary empty; each property goes through Add(Property), so the
    /// first unknown name or unsupported property type makes the constructor throw.
    /// </summary>
    public CrmFieldDictionary(CrmMetadata metadata, CrmDynamicEntity entity, Property[] properties) : this(metadata, entity)
    {
      if (properties != null)
      {
        foreach (var property in properties)
        {
          Add(property);
        }
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Hides the base Add, so the flag is set only when the call goes through this type; a
    /// duplicate key makes the base Add throw before the flag changes.
    /// </summary>
    public new void Add(string key, CrmField value)
    {
      base.Add(key, value);
      _isModified = true;
    }

    /// <summary>
    /// The field's own Name becomes its key, so it must be unique within the dictionary.
    /// </summary>
    public void Add(CrmField field)
    {
      Add(field.Name, field);
    }

    public void Add(Property property)
    {
      if (property == null)
      {
        throw new ArgumentNullException("property");
      }

      // TryGetValue leaves the metadata null for an unknown name, which the check below reports.
      _entity.Metadata.Attributes.TryGetValue(property.Name, out var metadata);

      if (metadata == null)
      {
        throw new ArgumentException("Metadata not found.", "property");
      }

      // The first matching type check wins; a string property becomes an entity name field when
      // the metadata marks it as one, and any property type not listed throws ArgumentException.
      if (property is CrmNumberProperty)
      {
        Add(new CrmIntegerField(metadata, property as CrmNumberProperty));
      }
      else if (property is StringProperty)
      {
        if (metadata.IsEntityName)
        {
          Add(new CrmEntityNameField(metadata, property as StringProperty));
        }
        else
        {
          Add(new CrmStringField(metadata, property as StringProperty));
        }
      }
      else if (property is CrmDateTimeProperty)
      {
        Add(new CrmDateTimeField(metadata, property as CrmDateTimeProperty));
      }
      else if (property is CrmBooleanProperty)
      {
        Add(new CrmBooleanField(metadata, property as CrmBooleanProperty));
      }
      else if (property is KeyProperty)
      {
        Add(new CrmKeyField(metadata, property as KeyProperty));
      }
      else if (property is PicklistProperty)
      {
        Add(new CrmPicklistField(metadata, property as PicklistProperty));
      }
      else if (property is DynamicEntityArrayProperty)
      {
        // Party list fields are the only fields that also receive the dictionary's CrmMetadata.
        Add(new CrmPartyListField(_metadata, metadata, property as DynamicEntityArrayProperty));
      }
      else if (property is LookupProperty)
      {
        Add(new CrmLookupField(metadata, property as LookupProperty));
      }
      else if (property is OwnerProperty)
      {
        Add(new CrmOwnerField(metadata, property as OwnerProperty));
      }
      else if (property is StatusProperty)
      {
        Add(new CrmStatusField(metadata, property as StatusProperty));
      }
      else if (property is EntityNameReferenceProperty)
      {
        Add(new CrmEntityNameReferenceField(metadata, property as EntityNameReferenceProperty));
      }
      else if (property is StateProperty)
      {
        Add(new CrmStateField(metadata, property as StateProperty));
      }
      else if (property is CustomerProperty)
      {
        Add(new CrmCustomerField(metadata, property as CustomerProperty));
      }
      else if (property is CrmMoneyProperty)
      {
        Add(new CrmMoneyField(metadata, property as CrmMoneyProperty));
      }
      else if (property is CrmDecimalProperty)
      {
        Add(new CrmDecimalField(metadata, property as CrmDecimalProperty));
      }
      else if (property is CrmFloatProperty)
      {
        Add(new CrmFloatField(metadata, property as CrmFloatProperty));
      }
      else if (property is UniqueIdentifierProperty)
      {
        Add(new CrmUniqueIdentifierField(metadata, property as UniqueIdentifierProperty));
      }
      else
      {
        throw new ArgumentException("property");
      }
    }

    /// <summary>
    /// Builds an empty field from metadata alone, without a loaded property, and keys it by the
    /// field's name like the other adds.
    /// </summary>
    public void Add(CrmAttributeMetadata metadata)
    {
      if (metadata == null)
      {
        throw new ArgumentNullException("metadata");
      }

      // Picklist and string attributes each split on a metadata flag into two field classes; an
      // attribute type with no case throws ArgumentException.
      switch (metadata.Type)
      {
        case Services.CrmMetadata3.AttributeType.Boolean:
          Add(new CrmBooleanField(metadata));
          break;
        case Services.CrmMetadata3.AttributeType.Customer:
          Add(new CrmCustomerField(metadata));
          break;
        case Services.CrmMetadata3.AttributeType.DateTime:
          Add(new CrmDateTimeField(metadata));
          break;
        case Services.CrmMetadata3.AttributeType.Decimal:
          Add(new CrmDecimalField(metadata));
          break;
        case Services.CrmMetadata3.AttributeType.Float:
          Add(new CrmFloatField(metadata));
          break;
        case Services.CrmMetadata3.AttributeType.Integer:
          Add(new CrmIntegerField(metadata));
          break;
        case Services.CrmMetadata3.AttributeType.Lookup:
          Add(new CrmLookupField(metadata));
          break;
        case Services.CrmMetadata3.AttributeType.Money:
          Add(new CrmMoneyField(metadata));
          break;
        case Services.CrmMetadata3.AttributeType.Owner:
          Add(new CrmOwnerField(metadata));
          break;
        case Services.CrmMetadata3.AttributeType.PartyList:
          Add(new CrmPartyListField(_metadata, metadata));
          break;
        case Services.CrmMetadata3.AttributeType.Picklist:
          if(metadata.IsEntityNameReference)
          {
            Add(new CrmEntityNameReferenceField(metadata));
          }
          else
          {
            Add(new CrmPicklistField(metadata));
          }         
          break;
        case Services.CrmMetadata3.AttributeType.PrimaryKey:
          Add(new CrmKeyField(metadata));
          break;
        case Services.CrmMetadata3.AttributeType.State:
          Add(new CrmStateField(metadata));
          break;
        case Services.CrmMetadata3.AttributeType.Status:
          Add(new CrmStatusField(metadata));
          break;
        case Services.CrmMetadata3.AttributeType.String:
          if (metadata.IsEntityName)
          {
            Add(new CrmEntityNameField(metadata));
          }
          else
          {
            Add(new CrmStringField(metadata));
          }
          break;
        case Services.CrmMetadata3.AttributeType.UniqueIdentifier:
          Add(new CrmUniqueIdentifierField(metadata));
          break;
        default:
          throw new ArgumentException("metadata");
      }
    }

    #endregion

    #region Custom Properties

    /// <summary>
    /// Hides the base indexer: reading with a null, empty or missing name returns null instead of
    /// throwing KeyNotFoundException.
    /// </summary>
    public CrmField this[string propertyName]
    {
      get
      {
        if (string.IsNullOrEmpty(propertyName))
        {
          return null;
        }
        else
        {
          if (!ContainsKey(propertyName))
          {
            return null;
          }
          else
          {
            return base[propertyName];
          }
        }
      }
      // Replacing an existing field sets the flag directly, while a new name goes through Add; a
      // null name makes ContainsKey throw ArgumentNullException.
      set
      {
        if (ContainsKey(propertyName))
        {
          base[propertyName] = value;
          _isModified = true;
        }
        else
        {
          Add(propertyName, value);
        }
      }
    }

    /// <summary>
    /// Fills the array in the dictionary's value enumeration order; an empty dictionary gives an
    /// empty array.
    /// </summary>
    public Property[] ToPropertyArray()
    {
      Property[] properties = new Property[this.Count];

      int count = 0;
      foreach (var field in Values)
      {
        properties[count++] = field.Property;
      }

      return properties;
    }

    #endregion

    /// <summary>
    /// The only way to reset the flag; the fields' own IsModified values are not consulted here.
    /// </summary>
    internal bool IsModified
    {
      get { return _isModified; }
      set { _isModified = value; }
    }
  }
}

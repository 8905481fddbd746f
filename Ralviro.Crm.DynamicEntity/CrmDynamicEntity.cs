/*
 * Wraps one entity record as a dictionary of typed fields checked against the entity's metadata,
 * and turns it back into a service DynamicEntity in ToDynamicEntity. Loading fills the fields from
 * the record's properties and then clears the dictionary's modified flag, so only later edits
 * count as changes. Reads and writes pass through the string indexer, which checks names against
 * the attribute metadata first. IsModified combines the dictionary flag with each field's own
 * flag.
 */
using System;
using Ralviro.Crm.Services.CrmData3;
using Ralviro.Crm.Metadata;

namespace Ralviro.Crm.DynamicEntity
{
    using DynamicEntity = Ralviro.Crm.Services.CrmData3.DynamicEntity;

    public class CrmDynamicEntity
    {
        private CrmEntityMetadata _metadata;

        // Fields represent a DynamicEntity's properties. 
        private CrmFieldDictionary _fields;

        /// <summary>
        /// Loads a record: the chained constructor checks arguments and resolves metadata by
        /// entity.Name, then its empty dictionary is replaced by one built from entity.Properties.
        /// Resetting IsModified makes that loaded state the baseline.
        /// </summary>
        public CrmDynamicEntity(CrmMetadata metadata, DynamicEntity entity) : 
            this(metadata, entity.Name)
        {
            _fields = new CrmFieldDictionary(metadata, this, entity.Properties);
            _fields.IsModified = false;
        }

        public CrmDynamicEntity(CrmMetadata metadata, string entityName)
        {
            if (metadata == null)
                throw new ArgumentNullException("metadata");
            if (entityName == null)
                throw new ArgumentNullException("entityName");

            _metadata = metadata.Entities[entityName];

            _fields = new CrmFieldDictionary(metadata, this);
        }

        public CrmEntityMetadata Metadata
        {
            get { return _metadata; }
        }

        public Guid? Id
        {
            // Goes through the indexer, so an unset key yields the attribute's default value; the
            // cast requires that value to be a Guid or null.
            get { return (Guid?)this[_metadata.PrimaryKey]; }
        }

        public string DisplayName
        {
            get { return (Fields.ContainsKey(_metadata.PrimaryField)) ? Fields[_metadata.PrimaryField].ToString() : string.Empty; }
        }

        public string EntityName
        {
            get { return _metadata.Name; }
        }

        #region Field Manipulation

        public object this[string propertyName]
        {
            get
            {
                // Lookup order is the set field's value, then the metadata default for a valid
                // attribute with no field yet, else AttributeNotFound; reading a never-assigned
                // attribute thus returns its DefaultValue rather than throwing.
                if (_fields.ContainsKey(propertyName))
                    return _fields[propertyName].UntypedValue;
                else if (_metadata.Attributes.ContainsKey(propertyName))
                    return _metadata.Attributes[propertyName].DefaultValue;
                else
                    throw CrmMetadataNotFoundException.AttributeNotFound(_metadata.Name, propertyName);
            }
            set
            {
                // Check to see if the attribute is a valid one
                if (!_metadata.Attributes.ContainsKey(propertyName))
                    throw CrmMetadataNotFoundException.AttributeNotFound(_metadata.Name, propertyName);

                // If the field does not yet exist, create it. 
                if (!_fields.ContainsKey(propertyName))
                {
                    // create field with appropriate type
                    if (value == null) return; // omit setting null properties
                    // A null assigned to an absent field has already returned just above, so unset
                    // attributes stay out of Fields. Otherwise the field is created from its
                    // attribute metadata, and its UntypedValue setter below parses and validates
                    // the value, throwing on rejection.
                    _fields.Add(_metadata.Attributes[propertyName]);
                }
                // Field should now exist, so set the value. 
                _fields[propertyName].UntypedValue = value;
            }
        }

        public CrmFieldDictionary Fields
        {
            get { return _fields; }
        }

        private object GetPropertyValue(Property property)
        {
            if (property == null)
                throw new ArgumentNullException("property");

            if (property is UniqueIdentifierProperty)
                return ((UniqueIdentifierProperty)property).Value;

            if (property is StringProperty)
                return ((StringProperty)property).Value;
            if (property is StatusProperty)
                return ((StatusProperty)property).Value;
            if (property is StateProperty)
                return ((StateProperty)property).Value;
            if (property is PicklistProperty)
                return ((PicklistProperty)property).Value;
            if (property is OwnerProperty)
                return ((OwnerProperty)property).Value;
            if (property is LookupProperty)
                return ((LookupProperty)property).Value;
            if (property is KeyProperty)
                return ((KeyProperty)property).Value;
            if (property is EntityNameReferenceProperty)
                return ((EntityNameReferenceProperty)property).Value;
            if (property is DynamicEntityArrayProperty)
                return ((DynamicEntityArrayProperty)property).Value;
            if (property is CustomerProperty)
                return ((CustomerProperty)property).Value;
            if (property is CrmNumberProperty)
                return ((CrmNumberProperty)property).Value;
            if (property is CrmMoneyProperty)
                return ((CrmMoneyProperty)property).Value;
            if (property is CrmFloatProperty)
                return ((CrmFloatProperty)property).Value;
            if (property is CrmDecimalProperty)
                return ((CrmDecimalProperty)property).Value;
            if (property is CrmDateTimeProperty)
                return ((CrmDateTimeProperty)property).Value;
            if (property is CrmBooleanProperty)
                return ((CrmBooleanProperty)property).Value;

            throw new NotSupportedException(string.Format(
                "The type {0} of property {1} in entity {2} is not supported.",
                property.GetType().FullName, property.Name, _metadata.Name));
        }
        #endregion

        public DynamicEntity ToDynamicEntity()
        {
            // Builds a new service object on each call from the entity name and the fields'
            // property array; CrmPartyListField uses it when a CrmDynamicEntity is assigned to a
            // party list.
            DynamicEntity retval = new DynamicEntity();
            retval.Name = this.EntityName;
            retval.Properties = this.Fields.ToPropertyArray();
            return retval;
        }

        public bool IsModified
        {
            get
            {
                // Stops at the first change found; party list fields ask their nested entities in
                // turn, so an edit inside a nested record surfaces here too.
                if (_fields.IsModified)
                    return true;
                foreach (CrmField field in _fields.Values)
                    if (field.IsModified)
                        return true;
                return false;
            }
        }
    }
}

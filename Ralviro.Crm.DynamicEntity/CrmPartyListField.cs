/*
 * Represents a party list attribute as a collection of wrapped entities, keeping the underlying
 * DynamicEntityArrayProperty in step whenever a new value is assigned. TryParse turns an array, a
 * single service entity, a wrapped collection or a single wrapped entity into a DynamicEntity
 * array. The setter then loads that array into the collection and stores it on the property. The
 * field is null when the collection is empty, and IsModified combines a change of count since load
 * with the nested entities' own change flags.
 */
using System;
using Ralviro.Crm.Services.CrmData3;
using Ralviro.Crm.Services.CrmMetadata3;
using Ralviro.Crm.Metadata;

namespace Ralviro.Crm.DynamicEntity
{
    using DynamicEntity = Ralviro.Crm.Services.CrmData3.DynamicEntity;

    public class CrmPartyListField : CrmField
    {
        private DynamicEntityArrayProperty _property;
        private CrmDynamicEntityCollection _entities;
        /// <summary>
        /// Count at load; zero for a field built without a property.
        /// </summary>
        private int _initialValueCount;

        public CrmPartyListField(CrmMetadata allMetadata, CrmAttributeMetadata metadata)
            : base(metadata)
        {
            _property = new DynamicEntityArrayProperty();
            _property.Name = this.Metadata.Name;
            this.Property = _property;
            _entities = new CrmDynamicEntityCollection(allMetadata);
        }

        public CrmPartyListField(CrmMetadata allMetadata, CrmAttributeMetadata metadata, DynamicEntityArrayProperty property)
            : base(metadata, property)
        {
            _property = property;
            _entities = new CrmDynamicEntityCollection(allMetadata);
            _entities.AddRange(_property.Value);
            // Read after the collection is filled, so it counts the loaded entities; an empty
            // array gives zero.
            _initialValueCount = (this.IsNull) ? 0 : this.TypedValue.Count;
        }

        public AttributeMetadata TypedMetadata
        {
            get { return this.Metadata.AttributeMetadata; }
        }

        public override bool IsNull
        {
            get { return _entities.Count == 0; }
        }

        public override object UntypedValue
        {
            get
            {
                // Returns the live collection even when it is empty, so this getter never returns
                // null.
                return _entities;
            }
            set
            {
                DynamicEntity[] newEntities;
                CrmPropertyException exception = this.TryParse(value, out newEntities);
                if (exception != null)
                    throw exception;

                // TryParse has already built the new array before this Clear. Assigning the
                // field's own collection back, as in TypedValue = TypedValue, therefore still
                // works, because ToDynamicEntityArray ran while the entries were present.
                _entities.Clear();
                if (newEntities != null)
                    _entities.AddRange(newEntities);
                _property.Value = newEntities;
            }
        }

        public CrmDynamicEntityCollection TypedValue
        {
            get { return _entities; }
            set { this.UntypedValue = value; }
        }

        public override bool IsModified
        {
            get
            {
                // A count difference catches added or removed entries; otherwise each nested
                // entity is asked, so an edit inside one party record also marks this field
                // modified.
                if (_initialValueCount != this.TypedValue.Count)
                    return true;

                foreach (CrmDynamicEntity entity in this.TypedValue)
                    if (entity.IsModified)
                        return true;

                return false;
            }
        }

        #region Methods

        public override CrmPropertyException CheckValue(object value)
        {
            DynamicEntity[] result;
            return this.TryParse(value, out result);
        }

        public CrmPropertyException TryParse(object value, out DynamicEntity[] result)
        {
            result = null;

            // Only null takes the required check; it leaves result null, which the setter turns
            // into an empty collection and a null property value.
            if (value == null)
            {
                // Check if the field is required
                if (!CheckRequiredLevel(value))
                    return CrmPropertyException.FieldIsRequired(this);
                return null;
            }

            if (value is DynamicEntity[])
            {
                result = value as DynamicEntity[];
                return null;
            }
            if (value is DynamicEntity)
            {
                result = new DynamicEntity[] { value as DynamicEntity };
                return null;
            }
            if (value is CrmDynamicEntityCollection)
            {
                result = (value as CrmDynamicEntityCollection).ToDynamicEntityArray();
                return null;
            }
            if (value is CrmDynamicEntity)
            {
                result = new DynamicEntity[] { (value as CrmDynamicEntity).ToDynamicEntity() };
                return null;
            }
            return CrmPropertyException.UnsupportedType(this, value);
        }

        public override string FormattedValue
        {
            get { return (this.IsNull) ? null : this.TypedValue.Count.ToString() + " records"; }
        }

        #endregion
    }
}

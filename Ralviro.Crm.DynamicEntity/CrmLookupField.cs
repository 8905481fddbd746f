/*
 * Holds a lookup reference over a LookupProperty, keeping the property's Lookup object in place
 * and marking null through its IsNull flag rather than a null reference. Writes are parsed by
 * TryParse, which checks the required level itself and hands other values to CrmReferenceField
 * with the attribute's valid references. The parsed reference is then written into the existing
 * Lookup. Change tracking compares the current Lookup's type and Value with a copy taken at load.
 */
using Ralviro.Crm.Services.CrmData3;
using Ralviro.Crm.Metadata;

namespace Ralviro.Crm.DynamicEntity
{
    public class CrmLookupField : CrmField
    {
        private LookupProperty _property;
        /// <summary>
        /// Copy of the loaded reference; stays null for a field built without a property, so such a
        /// field reports a change only once it holds a non-null lookup.
        /// </summary>
        private Lookup _initialValue;

        public CrmLookupField(CrmAttributeMetadata metadata)
            : base(metadata)
        {
            _property = new LookupProperty();
            _property.Name = this.Metadata.Name;
            this.Property = _property;
            InitializeValue();
        }

        public CrmLookupField(CrmAttributeMetadata metadata, LookupProperty property)
            : base(metadata, property)
        {
            _property = property;
            InitializeValue();
            // Holds a copy, since the setter changes the property's Lookup in place.
            _initialValue = CrmReferenceField.Copy(this.TypedValue);
        }

        private void InitializeValue()
        {
            // Guarantees a Lookup object exists, flagged null, because the setter writes into
            // _property.Value in place.
            if (_property.Value == null)
            {
                _property.Value = new Lookup();
                _property.Value.IsNull = true;
                _property.Value.IsNullSpecified = true;
            }
        }

        public override bool IsNull
        {
            get { return _property == null || _property.Value == null || _property.Value.IsNull; }
        }

        public override object UntypedValue
        {
            get
            {
                if (this.IsNull)
                    return null;
                else
                    return _property.Value;
            }
            set
            {
                CrmReference reference;
                CrmPropertyException exception = this.TryParse(value, out reference);

                if (exception != null)
                    throw exception;

                CrmReferenceField.SetReference(_property.Value, reference);
            }
        }

        public Lookup TypedValue
        {
            get { return (Lookup)this.UntypedValue; }
            set { this.UntypedValue = value; }
        }

        public override bool IsModified
        {
            get
            {
                Lookup current = this.TypedValue;
                if (current == null && _initialValue != null)
                    return true;
                if (current != null && _initialValue == null)
                    return true;
                if (current == null && _initialValue == null)
                    return false;

                // Both sides are non-null here; a reference counts as changed when its entity type
                // or its Value differs, while a different name alone does not.
                if (current.type != _initialValue.type)
                    return true;

                if (current.Value != _initialValue.Value)
                    return true;

                return false;
            }
        }

        #region Methods

        public override CrmPropertyException CheckValue(object value)
        {
            CrmReference result;
            return this.TryParse(value, out result);
        }

        public CrmPropertyException TryParse(object value, out CrmReference result)
        {
            result = null;

            // Only a null reference gets the required check here; every other value, including an
            // empty string, is judged by CrmReferenceField.TryParse.
            if (value == null)
            {
                // Check if the field is required
                if (!CheckRequiredLevel(value))
                    return CrmPropertyException.FieldIsRequired(this);
                return null;
            }

            return CrmReferenceField.TryParse(this, value, this.Metadata.ValidReferences, out result);
        }

        public override string FormattedValue
        {
            get { return (this.IsNull) ? null : this.TypedValue.name; }
        }

        #endregion
    }
}

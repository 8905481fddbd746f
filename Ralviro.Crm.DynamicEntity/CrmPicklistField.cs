/*
 * Represents a picklist attribute over a PicklistProperty whose Picklist object is ensured on
 * construction and then updated in place, with null shown by its IsNull flag. TryParse accepts an
 * option's integer value or its exact description text, both checked against the attribute's
 * options, and the setter stores the resulting integer. IsModified compares with the value at
 * load, and FormattedValue maps the integer back to its description.
 */
using Ralviro.Crm.Services.CrmData3;
using Ralviro.Crm.Services.CrmMetadata3;
using Ralviro.Crm.Metadata;

namespace Ralviro.Crm.DynamicEntity
{
    public class CrmPicklistField : CrmField
    {
        private PicklistProperty _property;
        /// <summary>
        /// Null for a field built without a property, so such a field counts as modified once any
        /// option is set.
        /// </summary>
        private int? _initialValue;

        public CrmPicklistField(CrmAttributeMetadata metadata)
            : base(metadata)
        {
            _property = new PicklistProperty();
            _property.Name = this.Metadata.Name;
            this.Property = _property;
            InitializeValue();
        }

        public CrmPicklistField(CrmAttributeMetadata metadata, PicklistProperty property)
            : base(metadata, property)
        {
            _property = property;
            InitializeValue();
            _initialValue = this.TypedValue;
        }

        private void InitializeValue()
        {
            if (_property.Value == null)
            {
                _property.Value = new Picklist();
                _property.Value.IsNull = true;
                _property.Value.IsNullSpecified = true;
            }
        }

        public PicklistAttributeMetadata TypedMetadata
        {
            get { return (PicklistAttributeMetadata)this.Metadata.AttributeMetadata; }
        }

        public override bool IsNull
        {
            // IsNull marks the value as null; IsNullSpecified only says whether that flag is
            // sent.
            get { return _property == null || _property.Value == null || _property.Value.IsNull; }
        }

        public override object UntypedValue
        {
            get
            {
                if (this.IsNull)
                    return null;
                else
                    return _property.Value.Value;
            }
            set
            {
                int? newValue;
                CrmPropertyException exception = this.TryParse(value, out newValue);
                if (exception != null)
                    throw exception;
                // A null result comes only from a null or empty input that passed the required
                // check; the stored number is left as it is and only flagged null.
                if (newValue == null)
                {
                    _property.Value.IsNull = true;
                    _property.Value.IsNullSpecified = true;
                }
                else
                {
                    _property.Value.IsNull = false;
                    _property.Value.IsNullSpecified = false;
                    _property.Value.Value = (int)newValue;
                }
            }
        }

        public int? TypedValue
        {
            get { return (int?)this.UntypedValue; }
            set { this.UntypedValue = value; }
        }

        public override bool IsModified
        {
            get
            {
                int? currentValue = this.TypedValue;
                // A change between null and a value, or between two numbers, counts as modified;
                // setting the loaded option again clears the flag.
                if (_initialValue.HasValue != currentValue.HasValue)
                    return true;
                if (_initialValue.HasValue && _initialValue.Value != currentValue.Value)
                    return true;
                return false;
            }
        }

        #region Methods

        public override CrmPropertyException CheckValue(object value)
        {
            int? result;
            return this.TryParse(value, out result);
        }

        public CrmPropertyException TryParse(object value, out int? result)
        {
            result = null;

            // Empty strings are treated like null, so "" clears a non-required picklist.
            if (IsNullOrEmpty(value))
            {
                // Check if the field is required
                if (!CheckRequiredLevel(value))
                    return CrmPropertyException.FieldIsRequired(this);
                return null;
            }

            int? picklistValue;
            // A boxed int matches here and must equal one of the option values: with options 1
            // "Hot" and 2 "Cold", 2 is accepted and 3 is rejected. Other numeric types such as a
            // long are not ints and fall through to the text match below.
            if (value is int?)
            {
                // We got an int (Picklist)
                picklistValue = value as int?;
                foreach (Option option in this.TypedMetadata.Options)
                {
                    if (option.OptionValue == picklistValue.Value)
                    {
                        result = picklistValue;
                        return null;
                    }
                }
                return CrmPropertyException.InvalidPicklistValue(this, picklistValue.Value);
            }

            string stringValue = value.ToString();

            // Matching on the description is exact and case-sensitive: "Cold" gives 2, while
            // "cold", or "2" as text, is rejected.
            foreach (Option option in this.TypedMetadata.Options)
            {
                if (option.Description == stringValue)
                {
                    result = option.OptionValue;
                    return null;
                }
            }
            return CrmPropertyException.InvalidPicklistValue(this, stringValue);
        }

        public override string FormattedValue
        {
            get
            {
                if (this.IsNull)
                    return null;

                int typedValue = this.TypedValue.Value;
                foreach (Option option in this.TypedMetadata.Options)
                {
                    if (option.OptionValue == typedValue)
                        return option.Description;
                }

                // A stored number with no matching option, which can come from a loaded property
                // since only the setter validates, is shown as its digits.
                return typedValue.ToString();
            }
        }

        #endregion
    }
}

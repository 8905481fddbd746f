/*
 * Represents a money attribute over a CrmMoneyProperty whose CrmMoney object is ensured on
 * construction and then updated in place, with null expressed through its IsNull flag. Every write
 * goes through TryParse, which accepts decimals or anything whose text parses as a decimal, and
 * checks the result against the attribute's minimum and maximum. IsModified compares the current
 * value with the value captured at load, and FormattedValue rounds to the attribute's precision.
 */
using Ralviro.Crm.Services.CrmData3;
using Ralviro.Crm.Services.CrmMetadata3;
using Ralviro.Crm.Metadata;

namespace Ralviro.Crm.DynamicEntity
{
    public class CrmMoneyField : CrmField
    {
        private CrmMoneyProperty _property;
        /// <summary>
        /// Value at load; null for a field built without a property, so such a field counts as
        /// modified once it holds any amount.
        /// </summary>
        private decimal? _initialValue;

        public CrmMoneyField(CrmAttributeMetadata metadata)
            : base(metadata)
        {
            _property = new CrmMoneyProperty();
            _property.Name = this.Metadata.Name;
            this.Property = _property;
            InitializeValue();
        }

        public CrmMoneyField(CrmAttributeMetadata metadata, CrmMoneyProperty property)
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
                _property.Value = new CrmMoney();
                _property.Value.IsNull = true;
                _property.Value.IsNullSpecified = true;
            }
        }

        public MoneyAttributeMetadata TypedMetadata
        {
            get { return (MoneyAttributeMetadata)this.Metadata.AttributeMetadata; }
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
                decimal? newValue;
                CrmPropertyException exception = this.TryParse(value, out newValue);
                if (exception != null)
                    throw exception;
                // A null result means the input was null or empty and allowed; the old amount is
                // left in place and only flagged null.
                if (newValue == null)
                {
                    _property.Value.IsNull = true;
                    _property.Value.IsNullSpecified = true;
                }
                else
                {
                    _property.Value.IsNull = false;
                    _property.Value.IsNullSpecified = false;
                    _property.Value.Value = (decimal)newValue;
                }
            }
        }

        public decimal? TypedValue
        {
            get { return (decimal?)this.UntypedValue; }
            set { this.UntypedValue = value; }
        }

        public override bool IsModified
        {
            get
            {
                decimal? currentValue = this.TypedValue;
                // Null versus a value, in either direction, counts as a change; for example, 10.00
                // loaded and 10.00 set again is not modified, but 10.00 set to null is.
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
            decimal? result;
            return this.TryParse(value, out result);
        }

        public CrmPropertyException TryParse(object value, out decimal? result)
        {
            result = null;

            // Null and empty strings share the required check, so an empty string clears the field
            // unless the attribute is required.
            if (IsNullOrEmpty(value))
            {
                // Check if the field is required
                if (!CheckRequiredLevel(value))
                    return CrmPropertyException.FieldIsRequired(this);
                return null;
            }

            decimal? decimalValue = null;
            decimal parsedDecimal;
            // A boxed decimal passes this test directly. Any other type, such as an int 5 or the
            // string "12.50", is converted by parsing its ToString text with decimal.TryParse
            // under the current culture, and text that does not parse is reported as an
            // unsupported type.
            if (value is decimal?)
                decimalValue = value as decimal?;
            else if (decimal.TryParse(value.ToString(), out parsedDecimal))
                decimalValue = parsedDecimal;
            if (!decimalValue.HasValue)
                return CrmPropertyException.UnsupportedType(this, value);

            // Bounds are compared as double, so the decimal is converted first; a value below
            // MinValue or above MaxValue is rejected, with the original input in the exception.
            double doubleValue = (double)decimalValue.Value;
            if (doubleValue < this.TypedMetadata.MinValue)
                return CrmPropertyException.BelowMinValue(this, value, this.TypedMetadata.MinValue);
            if (doubleValue > this.TypedMetadata.MaxValue)
                return CrmPropertyException.ExceedsMaxValue(this, value, this.TypedMetadata.MaxValue);

            result = decimalValue;
            return null;
        }

        public override string FormattedValue
        {
            // With Precision 2 the format is "N2", so 1234.5 shows as "1,234.50" under a culture
            // using comma grouping and a period decimal separator.
            get { return (this.IsNull) ? null : this.TypedValue.Value.ToString("N" + this.TypedMetadata.Precision); }
        }

        #endregion
    }
}

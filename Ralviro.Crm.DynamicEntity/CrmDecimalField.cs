using System.Linq;
using Ralviro.Crm.Metadata;
using Ralviro.Crm.Services.CrmData3;
using System.Xml.Serialization;
using Ralviro.Crm.Services.CrmMetadata3;

namespace Ralviro.Crm.DynamicEntity
{
    /// <summary>
    /// Provides functionality to work with decimal fields from a dynamic entity.
    /// </summary>
    public class CrmDecimalField : CrmField
    {
        CrmDecimalProperty _property;
        decimal? _initialValue;

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="CrmDecimalField" /> class.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        public CrmDecimalField(CrmAttributeMetadata metadata)
            : base(metadata)
        {
            _property = new CrmDecimalProperty();
            _property.Name = Metadata.Name;
            Property = _property;
            InitializeValue();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CrmDecimalField" /> class.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        /// <param name="property">The property.</param>
        public CrmDecimalField(CrmAttributeMetadata metadata, CrmDecimalProperty property)
            : base(metadata, property)
        {
            _property = property;
            // Runs before the snapshot, so a missing value is recorded as null.
            InitializeValue();
            _initialValue = TypedValue;
        }

        void InitializeValue()
        {
            if (_property.Value == null)
            {
                _property.Value = new CrmDecimal();
                _property.Value.IsNull = true;
                _property.Value.IsNullSpecified = true;
            }
        }

        #endregion

        /// <summary>
        /// Gets the metadata.
        /// </summary>
        /// <value>The metadata.</value>
        public DecimalAttributeMetadata TypedMetadata
        {
            get
            {
                return (DecimalAttributeMetadata)Metadata.AttributeMetadata;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the value is null.
        /// </summary>
        /// <value><c>true</c> if the value is null; otherwise, <c>false</c>.</value>
        public override bool IsNull
        {
            get 
            {
                return _property is null 
                    || _property.Value is null 
                    || _property.Value.IsNull;
            }
        }

        /// <summary>
        /// Gets or sets the value of this field as an untyped <see cref="object"/>.
        /// </summary>
        /// <value>The value.</value>
        public override object UntypedValue
        {
            get
            {
                return (IsNull) ? null : _property.Value.Value;
            }
            set
            {
                decimal? x;
                var exception = TryParse(value, out x);

                if (exception != null)
                    throw exception;

                if (x == null)
                {
                    _property.Value.IsNull = true;
                    _property.Value.IsNullSpecified = true;
                }
                else
                {
                    _property.Value.IsNull = false;
                    _property.Value.IsNullSpecified = false;
                    _property.Value.Value = x.Value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of this field as a typed <see cref="decimal"/>.
        /// </summary>
        /// <value>The typed value.</value>
        public decimal? TypedValue
        {
            get
            {
                return (decimal?)UntypedValue;
            }
            set
            {
                UntypedValue = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the value of this field was modified.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is modified; otherwise, <c>false</c>.
        /// </value>
        public override bool IsModified
        {
            get
            {
                decimal? x = TypedValue;

                if (_initialValue.HasValue != x.HasValue)
                    return true;

                if (!_initialValue.HasValue || _initialValue.Value == x.Value)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Checks the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public override CrmPropertyException CheckValue(object value)
        {
            decimal? x;
            return TryParse(value, out x);
        }

        /// <summary>
        /// Tries the parse the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="result">If parsing succeeded, the parsed value.</param>
        /// <returns></returns>
        public CrmPropertyException TryParse(object value, out decimal? result)
        {
            result = null;

            if (IsNullOrEmpty(value))
            {
                if (!CheckRequiredLevel(value))
                    return CrmPropertyException.FieldIsRequired(this);

                return null;
            }

            decimal? typed = null;

            if (value is decimal?)
            {
                typed = (decimal?)value;
            }
            else
            {
                decimal decimalValue;
                // Parses with the current culture, so "1,5" and "1.5" can give different results
                // depending on the locale.
                if (decimal.TryParse(value.ToString(), out decimalValue))
                {
                    typed = decimalValue;
                }
            }

            if (typed is null)
            {
                return CrmPropertyException.UnsupportedType(this, value);
            }

            // Range checks run only after a value is parsed; a null bound makes the comparison
            // false and lets the value through.
            if (typed < TypedMetadata.MinValue)
            {
                // The error shows the caller's original input, not the parsed decimal.
                return CrmPropertyException.BelowMinValue(this, value, TypedMetadata.MinValue);
            }

            if (typed > TypedMetadata.MaxValue)
            {
                return CrmPropertyException.ExceedsMaxValue(this, value, TypedMetadata.MaxValue);
            }

            result = typed;
            return null;
        }

        /// <summary>
        /// Gets the formatted value of this field.
        /// </summary>
        /// <value>The formatted value.</value>
        public override string FormattedValue
        {
            get
            {
                // Uses the metadata precision as the number of decimals; for example, precision 2
                // shows 1234.5 as "1,234.50" in an en-US culture.
                return (IsNull) ? null : TypedValue.Value.ToString("N" + TypedMetadata.Precision);
            }
        }
    }
}

using System;
using System.Linq;
using Ralviro.Crm.Metadata;
using Ralviro.Crm.Services.CrmData3;
using System.Xml.Serialization;
using Ralviro.Crm.Services.CrmMetadata3;

namespace Ralviro.Crm.DynamicEntity
{
    /// <summary>
    /// Provides functionality to work with DateTime fields from a dynamic entity.
    /// </summary>
    public class CrmDateTimeField : CrmField
    {
        CrmDateTimeProperty _property;
        DateTime? _initialValue;

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="CrmDateTimeField" /> class.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        public CrmDateTimeField(CrmAttributeMetadata metadata)
            : base(metadata)
        {
            _property = new CrmDateTimeProperty();
            _property.Name = Metadata.Name;
            Property = _property;
            InitializeValue();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CrmDateTimeField" /> class.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        /// <param name="property">The property.</param>
        public CrmDateTimeField(CrmAttributeMetadata metadata, CrmDateTimeProperty property)
            : base(metadata, property)
        {
            _property = property;
            // Runs before the snapshot, so a missing value becomes empty strings and is recorded
            // as null.
            InitializeValue();
            _initialValue = TypedValue;
        }

        void InitializeValue()
        {
            if (_property.Value == null)
            {
                _property.Value = new CrmDateTime();
                // Uses empty strings rather than null, since IsNull treats an empty Value as no
                // value.
                _property.Value.date = string.Empty;
                _property.Value.time = string.Empty;
                _property.Value.Value = string.Empty;
            }
        }

        #endregion

        /// <summary>
        /// Gets the metadata.
        /// </summary>
        /// <value>The metadata.</value>
        public AttributeMetadata TypedMetadata
        {
            get
            {
                return Metadata.AttributeMetadata;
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
                    || string.IsNullOrEmpty(_property.Value.Value);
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
                // Parses with the current culture; the setter stores the sortable "s" pattern, for
                // example "2010-03-05T14:30:00".
                return (IsNull) ? null : DateTime.Parse(_property.Value.Value);
            }
            set
            {
                DateTime? x;
                var exception = TryParse(value, out x);
                
                if (exception != null)
                    throw exception;

                if (x == null)
                {
                    // date and time are cleared too, so no stale parts remain beside an empty
                    // Value.
                    _property.Value.Value = string.Empty;
                    _property.Value.date = string.Empty;
                    _property.Value.time = string.Empty;
                }
                else
                {
                    // Only Value is written here; date and time are left unchanged.
                    _property.Value.Value = x.Value.ToString("s");
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of this field as a typed <see cref="DateTime"/>.
        /// </summary>
        /// <value>The typed value.</value>
        public DateTime? TypedValue
        {
            get
            {
                return (DateTime?)UntypedValue;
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
                DateTime? x = TypedValue;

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
            DateTime? x;
            return TryParse(value, out x);
        }

        /// <summary>
        /// Tries the parse the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="result">If parsing succeeded, the parsed value.</param>
        /// <returns></returns>
        public CrmPropertyException TryParse(object value, out DateTime? result)
        {
            result = null;

            if (IsNullOrEmpty(value))
            {
                if (!CheckRequiredLevel(value))
                    return CrmPropertyException.FieldIsRequired(this);

                return null;
            }

            if (value is DateTime?)
            {
                result = (DateTime?)value;
                return null;
            }

            DateTime dt;
            if (DateTime.TryParse(value as string, out dt))
            {
                result = dt;
                return null;
            }

            return CrmPropertyException.UnsupportedType(this, value);
        }

        /// <summary>
        /// Gets the formatted value of this field.
        /// </summary>
        /// <value>The formatted value.</value>
        public override string FormattedValue
        {
            get
            {
                // Uses the current culture's default date and time format.
                return (IsNull) ? null : TypedValue.Value.ToString();
            }
        }
    }
}

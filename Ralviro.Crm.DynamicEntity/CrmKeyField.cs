using System;
using System.Linq;
using Ralviro.Crm.Metadata;
using Ralviro.Crm.Services.CrmData3;
using System.Xml.Serialization;

namespace Ralviro.Crm.DynamicEntity
{
    /// <summary>
    /// Provides functionality to work with Key fields from a dynamic entity.
    /// </summary>
    public class CrmKeyField : CrmField
    {
        KeyProperty _property;
        Guid? _initialValue;

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="CrmKeyField" /> class.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        public CrmKeyField(CrmAttributeMetadata metadata)
            : base(metadata)
        {
            _property = new KeyProperty();
            _property.Name = Metadata.Name;
            // There is no InitializeValue here; a key stays null until one is set.
            Property = _property;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CrmKeyField" /> class.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        /// <param name="property">The property.</param>
        public CrmKeyField(CrmAttributeMetadata metadata, KeyProperty property)
            : base(metadata, property)
        {
            _property = property;
            _initialValue = TypedValue;
        }

        #endregion

        /// <summary>
        /// Gets a value indicating whether the value is null.
        /// </summary>
        /// <value><c>true</c> if the value is null; otherwise, <c>false</c>.</value>
        public override bool IsNull
        {
            get 
            {
                return _property is null 
                    || _property.Value is null;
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
                Guid? x;
                var exception = TryParse(value, out x);

                if (exception != null)
                    throw exception;

                if (x == null)
                {
                    // Clearing drops the Key object, so IsNull can rely only on Value being null.
                    _property.Value = null;
                }
                else
                {
                    // A new Key is made on the first write because clearing leaves no Key object
                    // behind.
                    if (_property.Value is null)
                        _property.Value = new Key();

                    _property.Value.Value = x.Value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of this field as a typed <see cref="Guid"/>.
        /// </summary>
        /// <value>The typed value.</value>
        public Guid? TypedValue
        {
            get
            {
                return (Guid?)UntypedValue;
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
                Guid? x = TypedValue;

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
            Guid? x;
            return TryParse(value, out x);
        }

        /// <summary>
        /// Tries the parse the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="result">If parsing succeeded, the parsed value.</param>
        /// <returns></returns>
        public CrmPropertyException TryParse(object value, out Guid? result)
        {
            result = null;

            if (value is null)
            {
                if (!CheckRequiredLevel(value))
                    return CrmPropertyException.FieldIsRequired(this);

                return null;
            }

            // Only Guid values are accepted; Guid strings are rejected as an unsupported type.
            if (value is Guid?)
            {
                result = (Guid?)value;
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
                return (IsNull) ? null : TypedValue.Value.ToString();
            }
        }
    }
}

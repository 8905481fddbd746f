using System;
using System.Linq;
using Ralviro.Crm.Metadata;
using Ralviro.Crm.Services.CrmData3;
using System.Xml.Serialization;
using Ralviro.Crm.Services.CrmMetadata3;

namespace Ralviro.Crm.DynamicEntity
{
    /// <summary>
    /// Provides functionality to work with Boolean fields from a dynamic entity.
    /// </summary>
    public class CrmBooleanField : CrmField
    {
        /// <summary>
        /// Holds the same object that the base class sees through Property, so writes made here
        /// reach the record that is sent back.
        /// </summary>
        CrmBooleanProperty _property;
        /// <summary>
        /// Snapshot taken once at construction; IsModified compares the current value against it.
        /// </summary>
        bool? _initialValue;

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="CrmBooleanField" /> class.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        public CrmBooleanField(CrmAttributeMetadata metadata)
            : base(metadata)
        {
            _property = new CrmBooleanProperty();
            _property.Name = Metadata.Name;
            Property = _property;
            InitializeValue();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CrmBooleanField" /> class.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        /// <param name="property">The property.</param>
        public CrmBooleanField(CrmAttributeMetadata metadata, CrmBooleanProperty property)
            : base(metadata, property)
        {
            _property = property;
            // Read before InitializeValue, so a property that arrived with no value records null
            // here rather than a value made later.
            _initialValue = TypedValue;
            InitializeValue();
        }

        void InitializeValue()
        {
            // Gives the setter a CrmBoolean to write into, since UntypedValue's setter
            // dereferences _property.Value without a null check.
            if (_property.Value == null)
            {
                _property.Value = new CrmBoolean();
                _property.Value.IsNull = true;
                _property.Value.IsNullSpecified = true;
            }
        }

        #endregion

        /// <summary>
        /// Gets the metadata.
        /// </summary>
        /// <value>The metadata.</value>
        public PicklistAttributeMetadata TypedMetadata
        {
            get
            {
                return (PicklistAttributeMetadata)Metadata.AttributeMetadata;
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
                // Only IsNull counts; IsNullSpecified just says whether that flag is sent, so a
                // value loaded with IsNull false and IsNullSpecified set stays visible.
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
                // TryParse runs the required-level check, so a required field rejects null or
                // empty input here with FieldIsRequired.
                bool? x;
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
                    // Both flags are cleared together, so IsNull is no longer sent.
                    _property.Value.IsNull = false;
                    _property.Value.IsNullSpecified = false;
                    _property.Value.Value = x.Value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of this field as a typed <see cref="bool"/>.
        /// </summary>
        /// <value>The typed value.</value>
        public bool? TypedValue
        {
            get
            {
                return (bool?)UntypedValue;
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
                bool? x = TypedValue;

                // A change between null and non-null counts as modified; two nulls do not.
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
            bool? x;
            return TryParse(value, out x);
        }

        /// <summary>
        /// Tries the parse the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="result">If parsing succeeded, the parsed value.</param>
        /// <returns></returns>
        public CrmPropertyException TryParse(object value, out bool? result)
        {
            result = null;

            // Null and empty input both count as clearing the value, and that is allowed only when
            // the required level permits it.
            if (IsNullOrEmpty(value))
            {
                if (!CheckRequiredLevel(value))
                    return CrmPropertyException.FieldIsRequired(this);

                return null;
            }

            if (value is bool?)
            {
                result = (bool?)value;

                return null;
            }

            bool b;
            // Any other object is matched by its text, so "True" or "false" are accepted while "1"
            // is rejected.
            if (bool.TryParse(value.ToString(), out b))
            {
                result = b;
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
                // Gives "True" or "False" from bool.ToString, and null when there is no value.
                return (IsNull) ? null : TypedValue.Value.ToString();
            }
        }
    }
}

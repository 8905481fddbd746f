using System.Linq;
using Ralviro.Crm.Metadata;
using Ralviro.Crm.Services.CrmData3;
using System.Xml.Serialization;
using Ralviro.Crm.Services.CrmMetadata3;

namespace Ralviro.Crm.DynamicEntity
{
    /// <summary>
    /// Provides functionality to work with string fields from a dynamic entity.
    /// </summary>
    public class CrmEntityNameField : CrmField
    {
        StringProperty _property;
        string _initialValue;

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="CrmEntityNameField" /> class.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        public CrmEntityNameField(CrmAttributeMetadata metadata)
            : base(metadata)
        {
            // No placeholder value is created; a null Value is treated as null by IsNull.
            _property = new StringProperty();
            _property.Name = Metadata.Name;
            Property = _property;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CrmEntityNameField" /> class.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        /// <param name="property">The property.</param>
        public CrmEntityNameField(CrmAttributeMetadata metadata, StringProperty property)
            : base(metadata, property)
        {
            _property = property;
            _initialValue = TypedValue;
        }

        #endregion

        /// <summary>
        /// Gets the metadata.
        /// </summary>
        /// <value>The metadata.</value>
        public StringAttributeMetadata TypedMetadata
        {
            get
            {
                return (StringAttributeMetadata)Metadata.AttributeMetadata;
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
                return _property is null || _property.Value is null;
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
                // Returns the stored string as it is, even when IsNull would say otherwise.
                return _property.Value;
            }
            set
            {
                string x;
                var exception = TryParse(value, out x);
                if (exception != null)
                    throw exception;

                _property.Value = x;
            }
        }

        /// <summary>
        /// Gets or sets the value of this field as a typed <see cref="string"/>.
        /// </summary>
        /// <value>The typed value.</value>
        public string TypedValue
        {
            get
            {
                return (string)UntypedValue;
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
                // Uses string equality, so null and "" count as different values.
                return _initialValue != TypedValue;
            }
        }

        /// <summary>
        /// Checks the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public override CrmPropertyException CheckValue(object value)
        {
            string x;
            return TryParse(value, out x);
        }

        /// <summary>
        /// Tries the parse the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="result">If parsing succeeded, the parsed value.</param>
        /// <returns></returns>
        public CrmPropertyException TryParse(object value, out string result)
        {
            result = null;

            string s;
            // Only strings and EntityName values are accepted; EntityName is stored through its
            // ToString text.
            if (value is null)
                s = null;
            else if (value is string)
                s = (string)value;
            else if (value is EntityName)
                s = value.ToString();
            else
                return CrmPropertyException.UnsupportedType(this, value);

            if (string.IsNullOrEmpty(s))
            {
                // Receives the original value, not the converted string s.
                if (!CheckRequiredLevel(value))
                    return CrmPropertyException.FieldIsRequired(this);

                // An empty string is stored as null, because result stays null.
                return null;
            }

            result = s;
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
                // Shows null rather than an empty string.
                return (string.IsNullOrEmpty(TypedValue)) ? null : TypedValue;
            }
        }
    }
}

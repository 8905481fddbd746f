using System.Linq;
using Ralviro.Crm.Metadata;
using Ralviro.Crm.Services.CrmData3;
using System.Xml.Serialization;

namespace Ralviro.Crm.DynamicEntity
{
    /// <summary>
    /// Provides functionality to work with Customer fields from a dynamic entity.
    /// </summary>
    public class CrmCustomerField : CrmField
    {
        CustomerProperty _property;
        Customer _initialValue;

        /// <summary>
        /// The only entity types a customer link may point to.
        /// </summary>
        static readonly string[] ValidTypes = new string[] { "account", "contact" };

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="CrmCustomerField" /> class.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        public CrmCustomerField(CrmAttributeMetadata metadata)
            : base(metadata)
        {
            _property = new CustomerProperty();
            _property.Name = Metadata.Name;
            Property = _property;
            InitializeValue();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CrmCustomerField" /> class.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        /// <param name="property">The property.</param>
        public CrmCustomerField(CrmAttributeMetadata metadata, CustomerProperty property)
            : base(metadata, property)
        {
            _property = property;
            // Runs before the snapshot here, unlike the order used in CrmBooleanField. The snapshot
            // is a copy, since the setter changes the property's Customer in place.
            InitializeValue();
            _initialValue = CrmReferenceField.Copy(TypedValue);
        }

        void InitializeValue()
        {
            if (_property.Value == null)
            {
                _property.Value = new Customer();
                _property.Value.IsNull = true;
                _property.Value.IsNullSpecified = true;
            }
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
                if (IsNull)
                    return null;

                // Returns the live Customer object, not a copy, so changes made through it skip
                // TryParse.
                return _property.Value;
            }
            set
            {
                CrmReference x;
                var exception = TryParse(value, out x);
                
                if (exception != null)
                    throw exception;

                // The existing Customer instance is updated in place instead of being replaced.
                CrmReferenceField.SetReference(_property.Value, x);
            }
        }

        /// <summary>
        /// Gets or sets the value of this field as a typed <see cref="Customer"/>.
        /// </summary>
        /// <value>The typed value.</value>
        public Customer TypedValue
        {
            get
            {
                return (Customer)UntypedValue;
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
                var current = TypedValue;

                // Null to non-null, or non-null to null, counts as a change.
                if (current is null && _initialValue != null)
                    return true;

                if (current != null && _initialValue is null)
                    return true;

                if (current is null && _initialValue is null)
                    return false;

                // Compares the entity type and the key value; the display name is not compared.
                return current.type != _initialValue.type || current.Value != _initialValue.Value;
            }
        }

        /// <summary>
        /// Checks the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public override CrmPropertyException CheckValue(object value)
        {
            CrmReference x;
            return TryParse(value, out x);
        }

        /// <summary>
        /// Tries the parse the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="result">If parsing succeeded, the parsed value.</param>
        /// <returns></returns>
        public CrmPropertyException TryParse(object value, out CrmReference result)
        {
            result = null;

            // Only a real null clears the value; empty strings are passed on to the reference
            // parser.
            if (value is null)
            {
                if (!CheckRequiredLevel(value))
                    return CrmPropertyException.FieldIsRequired(this);

                return null;
            }
            
            // Checks against the metadata's valid references, not against ValidTypes.
            return CrmReferenceField.TryParse(this, value, Metadata.ValidReferences, out result);
        }

        /// <summary>
        /// Gets the formatted value of this field.
        /// </summary>
        /// <value>The formatted value.</value>
        public override string FormattedValue
        {
            get
            {
                // Shows the customer's stored display name rather than its key.
                return (IsNull) ? null : TypedValue.name;
            }
        }
    }
}

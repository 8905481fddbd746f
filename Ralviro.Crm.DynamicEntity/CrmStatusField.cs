using System.Linq;
using Ralviro.Crm.Metadata;
using Ralviro.Crm.Services.CrmData3;
using Ralviro.Crm.Services.CrmMetadata3;
using System.Xml.Serialization;

namespace Ralviro.Crm.DynamicEntity
{
    /// <summary>
    /// Provides functionality to work with Status fields from a dynamic entity.
    /// </summary>
    public class CrmStatusField : CrmField
    {
        StatusProperty _property;
        int? _initialValue;

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="CrmStatusField" /> class.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        public CrmStatusField(CrmAttributeMetadata metadata)
            : base(metadata)
        {
            _property = new StatusProperty();
            _property.Name = Metadata.Name;
            Property = _property;
            InitializeValue();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CrmStatusField" /> class.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        /// <param name="property">The property.</param>
        public CrmStatusField(CrmAttributeMetadata metadata, StatusProperty property)
            : base(metadata, property)
        {
            _property = property;
            // Read before InitializeValue, so a missing value is recorded as null.
            _initialValue = TypedValue;
            InitializeValue();
        }

        void InitializeValue()
        {
            if (_property.Value == null)
            {
                _property.Value = new Status();
                _property.Value.IsNull = true;
                _property.Value.IsNullSpecified = true;
            }
        }

        #endregion

        /// <summary>
        /// Gets the metadata.
        /// </summary>
        /// <value>The metadata.</value>
        public StatusAttributeMetadata TypedMetadata
        {
            get
            {
                return (StatusAttributeMetadata)Metadata.AttributeMetadata;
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
                // Always throws, so the TypedValue setter also throws; status can only change
                // through a SetState method.
                throw CrmPropertyException.InvalidSetStatusRequest(this);
            }
        }

        /// <summary>
        /// Gets or sets the value of this field as a typed <see cref="int"/>.
        /// </summary>
        /// <value>The typed value.</value>
        public int? TypedValue
        {
            get
            {
                return (int?)UntypedValue;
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
                int? x = TypedValue;

                // Since the value cannot be set here, this can differ from the snapshot only if
                // the underlying property is changed elsewhere.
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
            return TryParse(value);
        }

        /// <summary>
        /// Tries the parse the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public CrmPropertyException TryParse(object value)
        {
            // Every value is rejected, including null, so CheckValue never passes for a status
            // field.
            return CrmPropertyException.InvalidSetStatusRequest(this);
        }

        /// <summary>
        /// Gets the formatted value of this field.
        /// </summary>
        /// <value>The formatted value.</value>
        public override string FormattedValue
        {
            get
            {
                if (IsNull)
                    return null;

                int typedValue = TypedValue.Value;

                // Looks up the option description that matches the numeric status.
                foreach (StatusOption option in TypedMetadata.Options)
                {
                    if (option.OptionValue == typedValue)
                        return option.Description;
                }

                // When no option matches, the raw number is shown instead.
                return typedValue.ToString();
            }
        }
    }
}

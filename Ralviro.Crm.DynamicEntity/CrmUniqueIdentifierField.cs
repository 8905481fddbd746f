/*
 * Wraps a UniqueIdentifierProperty so a Guid attribute can be read, checked and set through the
 * CrmField interface. Every write through UntypedValue or TypedValue goes through TryParse first,
 * which applies the required-level rule and accepts only a Guid. The parsed result is then written
 * into the property's existing UniqueIdentifier object. IsModified compares the current TypedValue
 * with the snapshot the property-taking constructor records.
 */
using System;
using Ralviro.Crm.Services.CrmData3;
using Ralviro.Crm.Metadata;

namespace Ralviro.Crm.DynamicEntity
{
    public class CrmUniqueIdentifierField : CrmField
    {
        private UniqueIdentifierProperty _property;
        /// <summary>
        /// Stays null for the metadata-only constructor, so a new field counts as modified once any
        /// Guid is set on it.
        /// </summary>
        private Guid? _initialValue;

        public CrmUniqueIdentifierField(CrmAttributeMetadata metadata)
            : base(metadata)
        {
            // Starts with a named, explicitly null value so the setters can write into it without
            // null checks.
            _property = new UniqueIdentifierProperty();
            _property.Name = this.Metadata.Name;
            // Assigned after the name is copied from the metadata, because the base setter rejects
            // a property whose name differs.
            this.Property = _property;
            InitializeValue();
        }

        public CrmUniqueIdentifierField(CrmAttributeMetadata metadata, UniqueIdentifierProperty property)
            : base(metadata, property)
        {
            _property = property;
            // When the caller's property has no Value, this attaches a new UniqueIdentifier to
            // that same property object.
            InitializeValue();
            // Captured after InitializeValue, so a missing value is recorded as null.
            _initialValue = this.TypedValue;
        }

        private void InitializeValue()
        {
            if (_property.Value == null)
            {
                _property.Value = new UniqueIdentifier();
                _property.Value.IsNull = true;
                _property.Value.IsNullSpecified = true;
            }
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
                Guid? newValue;
                // On failure the exception is thrown before anything is written, so the stored
                // value stays as it was.
                CrmPropertyException exception = this.TryParse(value, out newValue);
                if (exception != null)
                    throw exception;
                if (newValue == null)
                {
                    _property.Value.IsNull = true;
                    _property.Value.IsNullSpecified = true;
                }
                else
                {
                    _property.Value.IsNull = false;
                    _property.Value.IsNullSpecified = false;
                    _property.Value.Value = (Guid)newValue;
                }
            }
        }

        public Guid? TypedValue
        {
            get { return (Guid?)this.UntypedValue; }
            set { this.UntypedValue = value; }
        }

        public override bool IsModified
        {
            get
            {
                Guid? currentValue = this.TypedValue;
                if (_initialValue.HasValue != currentValue.HasValue)
                    return true;
                // Two Guids are compared by value; for example, with an initial Guid A and a
                // current Guid B, the result is true.
                if (_initialValue.HasValue && _initialValue.Value != currentValue.Value)
                    return true;
                return false;
            }
        }

        #region Methods

        public override CrmPropertyException CheckValue(object value)
        {
            Guid? result;
            return this.TryParse(value, out result);
        }

        public CrmPropertyException TryParse(object value, out Guid? result)
        {
            result = null;

            // Guid.Empty is neither null nor a string, so it passes this test and is stored as a
            // real, non-null value.
            if (IsNullOrEmpty(value))
            {
                // Check if the field is required
                if (!CheckRequiredLevel(value))
                    return CrmPropertyException.FieldIsRequired(this);
                return null;
            }

            // Only a boxed Guid is accepted; a string holding a Guid is rejected as an unsupported
            // type.
            if (value is Guid?)
            {
                result = value as Guid?;
                return null;
            }

            return CrmPropertyException.UnsupportedType(this, value);
        }

        public override string FormattedValue
        {
            // Guid.ToString() with no format uses the hyphenated 32-digit form, and this ignores
            // culture.
            get { return (this.IsNull) ? null : this.TypedValue.Value.ToString(); }
        }

        #endregion
    }
}

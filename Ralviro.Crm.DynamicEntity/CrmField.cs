using System;
using Ralviro.Crm.Services.CrmData3;
using Ralviro.Crm.Metadata;

namespace Ralviro.Crm.DynamicEntity
{
    /// <summary>
    /// Specifies methods to determine if a property value is valid.
    /// </summary>
    public abstract class CrmField
    {
        private Property _property;
        private CrmAttributeMetadata _metadata;

        /// <summary>
        /// Metadata is required and fixed for the field's lifetime; the property is checked against
        /// it.
        /// </summary>
        protected CrmField(CrmAttributeMetadata metadata)
        {
            if (metadata == null)
                throw new ArgumentNullException("metadata");
            _metadata = metadata;
        }

        protected CrmField(CrmAttributeMetadata metadata, Property property)
            : this(metadata)
        {
            this.Property = property;
        }

        /// <summary>
        /// Gets the entity property represented by this field.
        /// </summary>
        public Property Property
        {
            get { return _property; }
            // Only a property whose name matches the metadata's attribute name is accepted,
            // keeping Name and Metadata consistent.
            protected set
            {
                if (value == null)
                    throw new ArgumentNullException("property");
                if (string.IsNullOrEmpty(value.Name))
                    throw new ArgumentException("The property name must be set to a valid name.");
                if (value.Name != this.Metadata.Name)
                    throw new ArgumentException("The attribute name of the metadata " +
                        "(" + this.Metadata.Name + ") does not match the property name " +
                        "(" + value.Name + ").");

                _property = value;
            }
        }

        /// <summary>
        /// Gets the metadata of the field.
        /// </summary>
        public CrmAttributeMetadata Metadata
        {
            get { return _metadata; }
        }

        /// <summary>
        /// Gets the logical name of the field.
        /// </summary>
        public string Name
        {
            // Throws if read before the property is assigned; every shown constructor assigns it.
            get { return _property.Name; }
        }

        /// <summary>
        /// Returns whether the field has a NULL value.
        /// </summary>
        /// <value><c>true</c> if the field has a null value; otherwise, <c>false</c>.</value>
        public abstract bool IsNull { get; }

        /// <summary>
        /// Gets or sets the field value without type information.
        /// </summary>
        /// <value>The untyped field value.</value>
        public abstract object UntypedValue { get; set; }

        /// <summary>
        /// Gets whether the field value has been modified
        /// </summary>
        /// <value><c>true</c> if modified; otherwise, <c>false</c>.</value>
        public abstract bool IsModified { get; }

        /// <summary>
        /// Only null and the empty string count as empty; whitespace or zero do not.
        /// </summary>
        protected bool IsNullOrEmpty(object value)
        {
            if (value == null)
                return true;
            if (value is string)
                return string.IsNullOrEmpty(value as string);
            return false;
        }

        /// <summary>
        /// Gets whether the current field value is valid
        /// </summary>
        /// <value><c>true</c> if valid; otherwise, <c>false</c>.</value>
        public bool IsValid
        {
            get { return IsValidValue(UntypedValue); }
        }

        /// <summary>
        /// Checks if a value is valid.
        /// </summary>
        /// <param name="value">The value to check.</param>
        /// <returns><c>true</c> if valid; otherwise <c>false</c>.</returns>
        public bool IsValidValue(object value)
        {
            return CheckValue(value) == null;
        }

        /// <summary>
        /// Checks whether a value is permitted, in which case it will returned null. 
        /// Otherwise the problem will be returned as an exception. 
        /// </summary>
        /// <param name="value">The value to check against.</param>
        /// <returns>Null if the value is permitted. Otherwise a faulty exception instance.</returns>
        public abstract CrmPropertyException CheckValue(object value);

        /// <summary>
        /// Checks whether the field meets requirements.
        /// </summary>
        protected bool CheckRequiredLevel(object newValue)
        {
            // Non-required fields accept any value here; required ones reject null or empty.
            if (!this.Metadata.IsRequired)
                return true;
            else
                return !IsNullOrEmpty(newValue);
        }
        #region Object Members

        /// <summary>
        /// Two fields are equal when name, metadata type and null state match and, if not null,
        /// their untyped values are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            CrmField field = obj as CrmField;
            if (field == null)
                return false;
            if (this.Name != field.Name)
                return false;
            if (this.Metadata.Type != field.Metadata.Type)
                return false;
            if (this.IsNull != field.IsNull)
                return false;
            if (this.IsNull)
                return true;
            else
                return this.UntypedValue.Equals(field.UntypedValue);
        }

        /// <summary>
        /// Gets an untyped formatted and localized value in string format.
        /// </summary>
        /// <value>A formatted untyped value, or <code>null/Nothing</code> if the value is NULL.</value>
        public abstract string FormattedValue { get; }

        /// <summary>
        /// Null fields hash by their name, so two equal null fields hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            object value = this.UntypedValue;
            if (value != null)
                return value.GetHashCode();
            else
                return this.Name.GetHashCode();
        }

        public override string ToString()
        {
            return this.FormattedValue;
        }

        #endregion
    }
}

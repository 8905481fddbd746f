using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using Ralviro.Crm.Services.CrmData3;

namespace Ralviro.Crm.DynamicEntity
{
    /// <summary>
    /// Represents errors that occur when dealing with <see cref="CrmField"/> objects.
    /// </summary>
    /// <seealso cref="System.Exception" />
    /// <seealso cref="Ralviro.Crm.DynamicEntity.CrmField" />
    public class CrmPropertyException : Exception
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="CrmPropertyException"/> class without any detailed message.
        /// </summary>
        public CrmPropertyException()
            : base("Invalid property value.") { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CrmPropertyException"/> class with a detailed message.
        /// </summary>
        /// <param name="message">The message.</param>
        public CrmPropertyException(string message)
            : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CrmPropertyException"/> class with a detailed message and an inner exception.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public CrmPropertyException(string message, Exception innerException)
            : base(message, innerException) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CrmPropertyException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected CrmPropertyException(SerializationInfo info, StreamingContext context)
            : base(info,context) { }
        
        #endregion

        #region Common exception messages

        /// <summary>
        /// Every message starts with the field name; for example, a field "name" gives "Property
        /// name: ...".
        /// </summary>
        static CrmPropertyException Build(CrmField field, string message)
        {
            return new CrmPropertyException("Property " + field.Name
                + ": " + message);
        }

        /// <summary>
        /// Builds a new <see cref="CrmPropertyException"/> for an unsupported type exception.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static CrmPropertyException UnsupportedType(CrmField field, object value)
        {
            // Calls GetType on value, so it must never be called with null.
            return Build(field,
                "The type " + value.GetType().FullName
                + " is not supported.");
        }

        /// <summary>
        /// Builds a new <see cref="CrmPropertyException"/> for a datatype parse exception.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static CrmPropertyException CannotParse(CrmField field, object value)
        {
            return Build(field,
                "The value " + value
                    + " cannot be converted to a " + field.GetType().Name + ".");
        }

        /// <summary>
        /// Builds a new <see cref="CrmPropertyException"/> for unsupported <see cref="EntityReference"/> type exception.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="type">The type.</param>
        /// <param name="validTypes">The valid types.</param>
        /// <returns></returns>
        public static CrmPropertyException UnsupportedEntityReference(CrmField field, string type, string[] validTypes)
        {
            // Joins the type names with " or "; for example, { "account", "contact" } gives
            // "account or contact".
            StringBuilder sb = new StringBuilder();

            foreach (var refType in validTypes)
            {
                if (sb.Length > 0)
                    sb.Append(" or ");

                sb.Append(refType);
            }

            return Build(field,
                "The entity type " + type
                + " is not supported in this reference. The type property must be set to " + sb + ".");
        }

        /// <summary>
        /// Builds a new <see cref="CrmPropertyException"/> for maximum string length exceeded exception.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="value">The value.</param>
        /// <param name="maxLength">Maximum length of the string.</param>
        /// <returns></returns>
        public static CrmPropertyException MaxLengthExceeded(CrmField field, string value, int maxLength)
        {
            return Build(field,
                "The value \""
                + value + "\" exceeds the maximum string length (" + maxLength + ").");
        }

        /// <summary>
        /// Builds a new <see cref="CrmPropertyException"/> for an invalid set status request exception.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <returns></returns>
        public static CrmPropertyException InvalidSetStatusRequest(CrmField field)
        {
            // Used by CrmStatusField for every write, since status values are never set through
            // the field.
            return Build(field, "The value of a status property cannot be set directly."
                + " You have to use the appropriate SetState method.");
        }

        /// <summary>
        /// Builds a new <see cref="CrmPropertyException"/> for an invalid status value.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static CrmPropertyException InvalidStatusValue(CrmField field, int value)
        {
            return Build(field, "The value " + value + " is not a valid status.");
        }

        /// <summary>
        /// Builds a new <see cref="CrmPropertyException"/> for an invalid status value.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static CrmPropertyException InvalidStatusValue(CrmField field, string value)
        {
            return Build(field, "The value \"" + value + "\" is not a valid status.");
        }

        /// <summary>
        /// Builds a new <see cref="CrmPropertyException"/> for an invalid set state request exception.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <returns></returns>
        public static CrmPropertyException InvalidSetStateRequest(CrmField field)
        {
            return Build(field, "The value of a state property cannot be set directly."
                + " You have to use the appropriate SetState method.");
        }

        /// <summary>
        /// Builds a new <see cref="CrmPropertyException"/> for an invalid picklist value exception.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static CrmPropertyException InvalidPicklistValue(CrmField field, int value)
        {
            return Build(field, "The value " + value + " is not a valid picklist option.");
        }

        /// <summary>
        /// Builds a new <see cref="CrmPropertyException"/> for an invalid picklist value exception.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static CrmPropertyException InvalidPicklistValue(CrmField field, string value)
        {
            return Build(field, "The value \"" + value + "\" is not a valid picklist option.");
        }

        /// <summary>
        /// Builds a new <see cref="CrmPropertyException"/> for a below minimum value exception.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="value">The value.</param>
        /// <param name="minValue">The minimum value.</param>
        /// <returns></returns>
        public static CrmPropertyException BelowMinValue(CrmField field, object value, object minValue)
        {
            return Build(field, "The value \""
                + value + "\" is below the specified minimum value of " + minValue + ".");
        }

        /// <summary>
        /// Builds a new <see cref="CrmPropertyException"/> for a exceeds maximum value exception.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="value">The value.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <returns></returns>
        public static CrmPropertyException ExceedsMaxValue(CrmField field, object value, object maxValue)
        {
            return Build(field, "The value \""
                + value + "\" is larger than the specified maximum value of " + maxValue + ".");
        }

        /// <summary>
        /// Builds a new <see cref="CrmPropertyException"/> for a required property that has no value exception.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <returns></returns>
        public static CrmPropertyException FieldIsRequired(CrmField field)
        {
            // The field name appears twice: once in the prefix from Build and once inside this
            // sentence.
            return Build(field, "You must specify a value for the " + field.Name + " field.");
        }

        #endregion
    }
}

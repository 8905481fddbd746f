/*
 * Exposes an entity's state name as a read-only string field. The setter throws and TryParse
 * returns an InvalidSetStateRequest exception, so the value is only read from its StateProperty.
 * IsModified compares that string with the one captured at load.
 */
using Ralviro.Crm.Services.CrmData3;
using Ralviro.Crm.Services.CrmMetadata3;
using Ralviro.Crm.Metadata;

namespace Ralviro.Crm.DynamicEntity
{
    /// <summary>
    /// A read-only field representing the current state of an entity. It cannot be set, becuase state data is just one part of a SetStateRequest.
    /// </summary>
    public class CrmStateField : CrmField
    {
        private StateProperty _property;
        /// <summary>
        /// Null for a field built without a property, whose value is also null, so such a field
        /// reports no change.
        /// </summary>
        private string _initialValue;

        public CrmStateField(CrmAttributeMetadata metadata)
            : base(metadata)
        {
            _property = new StateProperty();
            _property.Name = this.Metadata.Name;
            this.Property = _property;
        }

        public CrmStateField(CrmAttributeMetadata metadata, StateProperty property)
            : base(metadata, property)
        {
            _property = property;
            _initialValue = this.TypedValue;
        }

        public StateAttributeMetadata TypedMetadata
        {
            get { return (StateAttributeMetadata)this.Metadata.AttributeMetadata; }
        }

        public override bool IsNull
        {
            // The state is a plain string, so null means a null Value with no separate null flag.
            get { return _property == null || _property.Value == null; }
        }

        public override object UntypedValue
        {
            get
            {
                return _property.Value;
            }
            set
            {
                throw CrmPropertyException.InvalidSetStateRequest(this);
            }
        }

        public string TypedValue
        {
            get { return (string)this.UntypedValue; }
            set { this.UntypedValue = value; }
        }

        public override bool IsModified
        {
            // Compares the strings by value, and both being null counts as unchanged.
            get { return _initialValue != this.TypedValue; }
        }

        #region Methods

        public override CrmPropertyException CheckValue(object value)
        {
            return this.TryParse(value);
        }

        public CrmPropertyException TryParse(object value)
        {
            return CrmPropertyException.InvalidSetStateRequest(this);
        }

        public override string FormattedValue
        {
            get { return this.TypedValue; }
        }

        #endregion
    }
}

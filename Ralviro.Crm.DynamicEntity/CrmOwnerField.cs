using Ralviro.Crm.Metadata;
using Ralviro.Crm.Services.CrmData3;

namespace Ralviro.Crm.DynamicEntity
{
  /// <summary>
  /// Owner reference field; only the systemuser and team entity types are listed here.
  /// </summary>
  public class CrmOwnerField : CrmField
  {
    #region Fields

    OwnerProperty _property;
    Owner _initialValue;

    /// <summary>
    /// This list is not passed to the parse; TryParse checks against Metadata.ValidReferences.
    /// </summary>
    static readonly string[] ValidTypes = { "systemuser", "team" };

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="CrmOwnerField"/> class.
    /// </summary>
    public CrmOwnerField(CrmAttributeMetadata metadata) : base(metadata)
    {
      _property = new OwnerProperty { Name = Metadata.Name };

      Property = _property;

      InitializeValue();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CrmOwnerField"/> class.
    /// </summary>
    /// <param name="property">The property.</param>
    public CrmOwnerField(CrmAttributeMetadata metadata, OwnerProperty property)
      : base(metadata, property)
    {
      _property = property;

      InitializeValue();

      // A copy, since the setter changes the property's Owner in place.
      _initialValue = CrmReferenceField.Copy(TypedValue);
    }

    #endregion

    #region Initialization

    /// <summary>
    /// Initializes the value.
    /// </summary>
    private void InitializeValue()
    {
      if (_property.Value == null)
      {
        _property.Value = new Owner();
        _property.Value.IsNull = true;
        _property.Value.IsNullSpecified = true;
      }
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets a value indicating whether this instance is null.
    /// </summary>
    /// <value><c>true</c> if this instance is null; otherwise, <c>false</c>.</value>
    public override bool IsNull
    {
      get
      {
        return (_property == null) ||
               (_property.Value == null) ||
               _property.Value.IsNull;
      }
    }

    /// <summary>
    /// Gets or sets the untyped value.
    /// </summary>
    /// <value>The untyped value.</value>
    public override object UntypedValue
    {
      get
      {
        if (IsNull)
        {
          return null;
        }
        return _property.Value;
      }
      set
      {
        CrmReference result;
        var exception = TryParse(value, out result);
        if (exception != null)
        {
          throw exception;
        }

        // The existing Owner instance is changed in place, not replaced.
        CrmReferenceField.SetReference(_property.Value, result);
      }
    }

    /// <summary>
    /// Gets or sets the typed value.
    /// </summary>
    /// <value>The typed value.</value>
    public Owner TypedValue
    {
      get { return (Owner)UntypedValue; }
      set { UntypedValue = value; }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is modified.
    /// </summary>
    /// <value><c>true</c> if this instance is modified; otherwise, <c>false</c>.</value>
    public override bool IsModified
    {
      get
      {
        var value = TypedValue;

        // Both null means not modified; one null means modified; otherwise the type and Guid are
        // compared, and the name is ignored.
        if ((value == null) && (_initialValue != null))
        {
          return true;
        }
        else if ((value != null) && (_initialValue == null))
        {
          return true;
        }
        else if ((value == null) && (_initialValue == null))
        {
          return false;
        }
        else
        {
          return ((value.type != _initialValue.type) || (value.Value != _initialValue.Value));
        }
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Checks whether the given value is valid for this field.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>
    /// The validation error, or null if the value is valid.
    /// </returns>
    public override CrmPropertyException CheckValue(object value)
    {
      CrmReference result;
      return TryParse(value, out result);
    }

    #endregion

    #region Value

    public override string FormattedValue
    {
      get { return IsNull ? null : TypedValue.name; }
    }

    #endregion

    #region Parsing

    /// <summary>
    /// Tries the parse.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="result">The result.</param>
    /// <returns></returns>
    public CrmPropertyException TryParse(object value, out CrmReference result)
    {
      result = null;

      // Only a real null is checked against the required level; a null reference wrapped in
      // another field goes through the shared parse.
      if (value == null)
      {
        if (!CheckRequiredLevel(value))
        {
          return CrmPropertyException.FieldIsRequired(this);
        }

        return null;
      }

      return CrmReferenceField.TryParse(this, value, Metadata.ValidReferences, out result);
    }

    #endregion
  } // CrmOwnerField
} // Ralviro.Crm.DynamicEntity

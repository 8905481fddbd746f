using Ralviro.Crm.Metadata;
using Ralviro.Crm.Services.CrmData3;
using Ralviro.Crm.Services.CrmMetadata3;

namespace Ralviro.Crm.DynamicEntity
{
  /// <summary>
  /// Integer field over a CrmNumberProperty, checked against the minimum and maximum in the
  /// attribute metadata.
  /// </summary>
  public class CrmIntegerField : CrmField
  {
    #region Fields

    private CrmNumberProperty _property;
    private int? _initialValue;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="CrmIntegerField"/> class.
    /// </summary>
    public CrmIntegerField(CrmAttributeMetadata metadata)
      : base(metadata)
    {
      _property = new CrmNumberProperty { Name = Metadata.Name };

      // The base class exposes the new property, so ToPropertyArray sends this same instance.
      Property = _property;

      InitializeValue();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CrmIntegerField"/> class.
    /// </summary>
    /// <param name="metadata">The metadata.</param>
    /// <param name="property">The property.</param>
    public CrmIntegerField(CrmAttributeMetadata metadata, CrmNumberProperty property)
      : base(metadata, property)
    {
      _property = property;

      InitializeValue();

      // The initial value is taken after InitializeValue, so a missing value is recorded as null
      // and IsModified starts out false.
      _initialValue = TypedValue;
    }

    #endregion

    #region Initialization

    /// <summary>
    /// Initializes the value.
    /// </summary>
    private void InitializeValue()
    {
      // This ensures _property.Value is never null afterwards, so the setter can write flags
      // without a null check.
      if (_property.Value == null)
      {
        _property.Value = new CrmNumber();
        _property.Value.IsNull = true;
        _property.Value.IsNullSpecified = true;
      }
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the typed metadata.
    /// </summary>
    /// <value>The typed metadata.</value>
    public IntegerAttributeMetadata TypedMetadata
    {
      get { return (IntegerAttributeMetadata)Metadata.AttributeMetadata; }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is null.
    /// </summary>
    /// <value><c>true</c> if this instance is null; otherwise, <c>false</c>.</value>
    public override bool IsNull
    {
      get
      {
        // Only IsNull counts; IsNullSpecified just says whether that flag is sent, so a value
        // loaded with IsNull false and IsNullSpecified set stays visible.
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
        return _property.Value.Value;
      }
      set
      {
        int? result;
        var exception = TryParse(value, out result);
        if (exception != null)
        {
          throw exception;
        }

        // Both null flags are set or cleared as a pair, so IsNull is sent only for null.
        if (result == null)
        {
          _property.Value.IsNull = true;
          _property.Value.IsNullSpecified = true;
        }
        else
        {
          _property.Value.IsNull = false;
          _property.Value.IsNullSpecified = false;
          _property.Value.Value = result.Value;
        }
      }
    }

    /// <summary>
    /// Gets or sets the typed value.
    /// </summary>
    /// <value>The typed value.</value>
    public int? TypedValue
    {
      get { return (int?)UntypedValue; }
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

        // If exactly one of the two is null, that counts as modified; if both are null, it does
        // not.
        if (_initialValue.HasValue != value.HasValue)
        {
          return true;
        }

        // Both have values. Compare the actual values.
        return _initialValue.HasValue &&
               (_initialValue.Value != value.Value);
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
      int? result;
      return TryParse(value, out result);
    }

    #endregion

    #region Value

    public override string FormattedValue
    {
      get { return IsNull ? null : TypedValue.Value.ToString(); }
    }

    #endregion

    #region Parsing

    /// <summary>
    /// Tries the parse.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="result">The result.</param>
    /// <returns></returns>
    public CrmPropertyException TryParse(object value, out int? result)
    {
      result = null;

      // An empty value only fails when the attribute's required level rejects it; otherwise it
      // clears the field.
      if (IsNullOrEmpty(value))
      {
        if (!CheckRequiredLevel(value))
        {
          return CrmPropertyException.FieldIsRequired(this);
        }

        return null;
      }

      int? typed = null;
      if (value is int?)
      {
        typed = (int?)value;
      }
      else
      {
        int intValue;
        // Anything that is not already an int is parsed from its ToString; for example a long 5 or
        // the string "5" both give 5, while "5.0" fails as an unsupported type.
        if (int.TryParse(value.ToString(), out intValue))
        {
          typed = intValue;
        }
      }

      if (typed == null)
      {
        return CrmPropertyException.UnsupportedType(this, value);
      }

      // The bounds are inclusive; a value equal to MinValue or MaxValue is accepted.
      if (typed.Value < TypedMetadata.MinValue)
      {
        return CrmPropertyException.BelowMinValue(this, value, TypedMetadata.MinValue);
      }

      if (typed.Value > TypedMetadata.MaxValue)
      {
        return CrmPropertyException.ExceedsMaxValue(this, value, TypedMetadata.MaxValue);
      }

      result = typed;

      return null;
    }

    #endregion
  } // CrmIntegerField
} // Ralviro.Crm.DynamicEntity

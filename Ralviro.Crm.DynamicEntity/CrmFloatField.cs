using Ralviro.Crm.Metadata;
using Ralviro.Crm.Services.CrmData3;
using Ralviro.Crm.Services.CrmMetadata3;

namespace Ralviro.Crm.DynamicEntity
{
  /// <summary>
  /// Float field checked against the metadata bounds and formatted with the attribute's precision.
  /// </summary>
  public class CrmFloatField : CrmField
  {
    #region Fields

    CrmFloatProperty _property;

    private float? _initialValue;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="CrmFloatField"/> class.
    /// </summary>
    public CrmFloatField(CrmAttributeMetadata metadata) : base(metadata)
    {
      _property = new CrmFloatProperty { Name = Metadata.Name };

      Property = _property;

      InitializeValue();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CrmFloatField"/> class.
    /// </summary>
    /// <param name="property">The property.</param>
    public CrmFloatField(CrmAttributeMetadata metadata, CrmFloatProperty property)
      : base(metadata, property)
    {
      _property = property;

      InitializeValue();

      // The initial value is read after InitializeValue, so a missing value counts as null.
      _initialValue = TypedValue;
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
        _property.Value = new CrmFloat();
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
    public FloatAttributeMetadata TypedMetadata
    {
      get { return (FloatAttributeMetadata)Metadata.AttributeMetadata; }
    }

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
        return _property.Value.Value;
      }
      set
      {
        float? result;
        var exception = TryParse(value, out result);
        if (exception != null)
        {
          throw exception;
        }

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
    public float? TypedValue
    {
      get { return (float?)UntypedValue; }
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

        // An exact float comparison is used; any change in the stored bits, even a tiny one,
        // counts as modified.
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
      float? result;
      return TryParse(value, out result);
    }

    #endregion

    #region Value

    public override string FormattedValue
    {
      // The format is "N" followed by the precision; for example a precision of 2 turns 1234.5
      // into "1,234.50" in an invariant-style culture.
      get { return IsNull ? null : TypedValue.Value.ToString("N" + TypedMetadata.Precision); }
    }

    #endregion

    #region Parsing

    /// <summary>
    /// Tries the parse.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="result">The result.</param>
    /// <returns></returns>
    public CrmPropertyException TryParse(object value, out float? result)
    {
      result = null;

      if (IsNullOrEmpty(value))
      {
        if (!CheckRequiredLevel(value))
        {
          return CrmPropertyException.FieldIsRequired(this);
        }

        return null;
      }

      float? typed = null;
      if (value is float?)
      {
        typed = (float?)value;
      }
      else if (value is double?)
      {
        // A double is narrowed to float, which can round it; for example 0.1d becomes about
        // 0.100000001f before the bounds check.
        typed = (float?)(double?)value;
      }
      else
      {
        float floatValue;
        // Strings are parsed with the current culture, so the decimal separator depends on it.
        if (float.TryParse(value.ToString(), out floatValue))
        {
          typed = floatValue;
        }
      }

      if (typed == null)
      {
        return CrmPropertyException.UnsupportedType(this, value);
      }

      // The checks run on the value after narrowing to float, so a double just past a bound can
      // round inside it.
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
  } // CrmFloatField
} // Ralviro.Crm.DynamicEntity

using System;
using Ralviro.Crm.Metadata;
using Ralviro.Crm.Services.CrmData3;
using Ralviro.Crm.Services.CrmMetadata3;

namespace Ralviro.Crm.DynamicEntity
{
  /// <summary>
  /// String field checked against the attribute's maximum length.
  /// </summary>
  public class CrmStringField : CrmField
  {
    #region Fields

    private StringProperty _property;
    private string _initialValue;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="CrmStringField"/> class.
    /// </summary>
    public CrmStringField(CrmAttributeMetadata metadata)
      : base(metadata)
    {
      // No placeholder is created here, so Value stays null until it is set.
      _property = new StringProperty { Name = Metadata.Name };

      Property = _property;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CrmStringField"/> class.
    /// </summary>
    /// <param name="property">The property.</param>
    public CrmStringField(CrmAttributeMetadata metadata, StringProperty property)
      : base(metadata, property)
    {
      _property = property;

      _initialValue = TypedValue;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the typed metadata.
    /// </summary>
    /// <value>The typed metadata.</value>
    public StringAttributeMetadata TypedMetadata
    {
      get { return (StringAttributeMetadata)Metadata.AttributeMetadata; }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is null.
    /// </summary>
    /// <value><c>true</c> if this instance is null; otherwise, <c>false</c>.</value>
    public override bool IsNull
    {
      get
      {
        return (_property == null) || string.IsNullOrEmpty(_property.Value);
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
        return _property.Value;
      }
      set
      {
        string result;
        var exception = TryParse(value, out result);
        if (exception != null)
        {
          throw exception;
        }

        // Clearing stores "" rather than null; IsModified treats null and "" alike.
        _property.Value = (result == null) ? String.Empty : result; 
      }
    }

    /// <summary>
    /// Gets or sets the typed value.
    /// </summary>
    /// <value>The typed value.</value>
    public string TypedValue
    {
      get { return (string)UntypedValue; }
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
        return (_initialValue ?? String.Empty) != (TypedValue ?? String.Empty);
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
      string result;
      return TryParse(value, out result);
    }

    #endregion

    #region Value

    public override string FormattedValue
    {
      get { return string.IsNullOrEmpty(TypedValue) ? null : TypedValue; }
    }

    #endregion

    #region Parsing

    /// <summary>
    /// Tries the parse.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="result">The result.</param>
    /// <returns></returns>
    public CrmPropertyException TryParse(object value, out string result)
    {
      result = null;
      // Any object is accepted through ToString, so only the length can fail; an object whose
      // ToString returns "" counts as empty.
      string typed = (value == null) ? null : value.ToString();

      if (string.IsNullOrEmpty(typed))
      {
        if (!CheckRequiredLevel(value))
        {
          return CrmPropertyException.FieldIsRequired(this);
        }

        return null;
      }

      // The length is counted in UTF-16 chars; with MaxLength 100, a string of 101 chars fails.
      if (typed.Length > TypedMetadata.MaxLength)
      {
        return CrmPropertyException.MaxLengthExceeded(this, typed, TypedMetadata.MaxLength);
      }

      result = typed;

      return null;
    }

    #endregion
  } // CrmStringField
} // Ralviro.Crm.DynamicEntity

using System;
using Ralviro.Crm.Metadata;
using Ralviro.Crm.Services.CrmData3;
using Ralviro.Crm.Services.CrmMetadata3;

namespace Ralviro.Crm.DynamicEntity
{
  /// <summary>
  /// Field for a picklist attribute that holds an entity name; the value is checked against the
  /// option descriptions rather than the option numbers.
  /// </summary>
  public class CrmEntityNameReferenceField : CrmField
  {
    #region Fields

    private EntityNameReferenceProperty _property;
    private string _initialValue;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="CrmEntityNameReferenceField"/> class.
    /// </summary>
    public CrmEntityNameReferenceField(CrmAttributeMetadata metadata) : base(metadata)
    {
      _property = new EntityNameReferenceProperty { Name = Metadata.Name };

      Property = _property;

      InitializeValue();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CrmEntityNameReferenceField"/> class.
    /// </summary>
    /// <param name="property">The property.</param>
    public CrmEntityNameReferenceField(CrmAttributeMetadata metadata, EntityNameReferenceProperty property)
      : base(metadata, property)
    {
      _property = property;

      InitializeValue();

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
        _property.Value = new EntityNameReference();
        // An empty reference is null, and IsNull treats both null and empty as null.
        _property.Value.Value = null;
      }
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the typed metadata.
    /// </summary>
    /// <value>The typed metadata.</value>
    public PicklistAttributeMetadata TypedMetadata
    {
      get { return (PicklistAttributeMetadata)Metadata.AttributeMetadata; }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is null.
    /// </summary>
    /// <value><c>true</c> if this instance is null; otherwise, <c>false</c>.</value>
    public override bool IsNull
    {
      get
      {
        return string.IsNullOrEmpty(_property.Value.Value);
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
        return _property.Value.Value;
      }
      set
      {
        String result;
        var exception = TryParse(value, out result);
        if (exception != null)
        {
          throw exception;
        }

        // Clearing stores an empty string rather than null, so after a clear TypedValue returns ""
        // and not null.
        _property.Value.Value = (result == null) ? String.Empty : result;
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
        // This is an ordinal string comparison in which null and a cleared "" are alike.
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

      string typed;
      if (value == null)
      {
        typed = null;
      }
      else if (value is string)
      {
        typed = (string)value;
      }
      else if (value is EntityName)
      {
        // An EntityName enum value is turned into its member name, which then has to match an
        // option description.
        typed = value.ToString();
      }
      else
      {
        return CrmPropertyException.UnsupportedType(this, value);
      }

      if (string.IsNullOrEmpty(typed))
      {
        if (!CheckRequiredLevel(value))
        {
          return CrmPropertyException.FieldIsRequired(this);
        }

        return null;
      }

      // The match is exact and case-sensitive against each option's Description; a string that
      // matches no option cannot be parsed.
      foreach (var option in TypedMetadata.Options)
      {
        if (option.Description == typed)
        {
          result = typed;
          return null;
        }
      }

      return CrmPropertyException.CannotParse(this, value);
    }

    #endregion
  } // CrmEntityNameReferenceField
} // Ralviro.Crm.DynamicEntity

/*
 * Shows a numeric, money, state, status or string field of a CRM record as editable text. Either
 * constructor checks the type, binds one CrmField and calls Initialize. Initialize puts the
 * field's formatted value into the box before setting _initialized, so that first Text assignment
 * raises no events. Each later text change raises PropertyValueChanged and checks the raw text
 * again, raising PropertyValidStateChanged only when validity flips. Leaving the box writes valid
 * text into the field and replaces it with the formatted form.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

using Ralviro.Crm.Metadata;
using Ralviro.Crm.DynamicEntity;
using Ralviro.Crm.Services.CrmMetadata3;

namespace Ralviro.Crm.WinControls.PropertyEditor
{
  public class CrmTextBox : TextBox, ICrmPropertyEditor
  {
    private CrmField _field;
    private bool _initialized;
    private bool _validState;
    private bool _autoShowError;

    #region Events

    public event EventHandler PropertyValueChanged;
    public event EventHandler<PropertyValidStateChangedEventArgs> PropertyValidStateChanged;

    #endregion

    #region Constructors

    public CrmTextBox(CrmField field)
    {
      if (field == null)
        throw new ArgumentNullException("field");
      CheckAttributeType(field.Metadata);
      _field = field;
      Initialize();
    }

    public CrmTextBox(CrmDynamicEntity dynamicEntity, string propertyName)
    {
      if (dynamicEntity == null)
        throw new ArgumentNullException("dynamicEntity");
      if (propertyName == null)
        throw new ArgumentNullException("propertyName");

      CrmEntityMetadata entityMetadata = dynamicEntity.Metadata;
      if (entityMetadata == null)
        throw new ArgumentNullException("dynamicEntity.Metadata");

      if (!entityMetadata.Attributes.ContainsKey(propertyName))
        throw new ArgumentException("The attribute " + propertyName + " does not exist in the metadata.");

      CrmAttributeMetadata attributeMetaData = entityMetadata.Attributes[propertyName];
      CheckAttributeType(attributeMetaData);
      _field = dynamicEntity.Fields[propertyName];
      // When the metadata defines the property but the entity has no field for it, a field is
      // created and read back, so the editor always binds to a field the entity holds.
      if (_field == null)
      {
        dynamicEntity.Fields.Add(attributeMetaData);
        _field = dynamicEntity.Fields[propertyName];
      }
      Initialize();
    }

    #endregion

    #region Private methods

    private void Initialize()
    {
      _validState = _field.IsValid;
      Text = _field.FormattedValue;
      // Only the four numeric types are right-aligned; state, status and string text stays
      // left-aligned.
      switch (_field.Metadata.Type)
      {
        case AttributeType.Decimal:
        case AttributeType.Float:
        case AttributeType.Integer:
        case AttributeType.Money:
          TextAlign = HorizontalAlignment.Right;
          break;
      }
      if (_field.Metadata.IsReadOnly)
      {
        this.ReadOnly = true;
      }
      // _autoShowError is still false here, so this call leaves the default colors.
      SetColors(_field.IsValidValue(this.Text));
      _initialized = true;
    }

    private void CheckAttributeType(CrmAttributeMetadata attributeMetadata)
    {
      switch (attributeMetadata.Type)
      {
        case AttributeType.Decimal:
        case AttributeType.Float:
        case AttributeType.Integer:
        case AttributeType.Money:
        case AttributeType.State:
        case AttributeType.Status:
        case AttributeType.String:
          return;
      }
      throw new ArgumentException("The attribute " + attributeMetadata.Name + " cannot be used in a CrmTextBox.");
    }

    private void SetColors(bool valid)
    {
      if (_autoShowError)
      {
        if (valid)
        {
          BackColor = System.Drawing.SystemColors.Window;
          ForeColor = System.Drawing.SystemColors.WindowText;
        }
        else
        {
          BackColor = System.Drawing.Color.Red;
          ForeColor = System.Drawing.Color.White;
        }
      }
    } 

    #endregion

    #region Private Events

    protected override void OnTextChanged(EventArgs e)
    {
      if (_initialized)
      {
        // Before initialization the base TextChanged event is skipped as well, so no handler sees
        // the initial text.
        base.OnTextChanged(e);
        OnPropertyValueChanged();
      }
    }

    protected override void OnLeave(EventArgs e)
    {
      // Invalid text is neither stored nor reformatted and stays in the box. Valid text is written
      // as UntypedValue and replaced by the field's formatted form. If that form differs from what
      // was typed, the assignment runs OnTextChanged again and raises PropertyValueChanged once
      // more.
      if (_field.IsValidValue(Text))
      {
        _field.UntypedValue = Text;
        Text = _field.FormattedValue;
      }
      base.OnLeave(e);
    }

    #endregion

    #region Protected methods

    protected virtual void OnPropertyValueChanged()
    {
      if (PropertyValueChanged != null)
        PropertyValueChanged(this, EventArgs.Empty);

      // Validity is judged on the raw text, so an edit can flip the valid state before leaving the
      // box writes it to the field.
      bool curValidState = _field.IsValidValue(this.Text);

      if (curValidState != _validState)
      {
        _validState = curValidState;
        OnPropertyValidStateChanged(curValidState);
      }
    }

    protected virtual void OnPropertyValidStateChanged(bool newValue)
    {
      // Colors change only when AutoShowError is on: invalid gives white on red, and valid
      // restores the system window colors.
      SetColors(newValue);
      if (this.PropertyValidStateChanged != null)
      {
        PropertyValidStateChangedEventArgs args = new PropertyValidStateChangedEventArgs(newValue);
        this.PropertyValidStateChanged(this, args);
      }
    }

    #endregion

    #region ICrmPropertyEditor Members

    bool ICrmPropertyEditor.AutoShowError
    {
      get
      {
        return _autoShowError;
      }
      set
      {
        _autoShowError = value;
      }
    }

    CrmField ICrmPropertyEditor.Field
    {
      get { return _field; }
    }

    object ICrmPropertyEditor.CurrentValue
    {
      // Returns the raw text, not a parsed or stored field value.
      get { return this.Text; }
    }

    event EventHandler ICrmPropertyEditor.PropertyValueChanged
    {
      add { PropertyValueChanged += value; }
      remove { PropertyValueChanged -= value; }
    }

    event EventHandler<PropertyValidStateChangedEventArgs> ICrmPropertyEditor.PropertyValidStateChanged
    {
      add { PropertyValidStateChanged += value; }
      remove { PropertyValidStateChanged -= value; }
    }

    /// <summary>
    /// Maps to TextBox.ReadOnly, so unlike CrmComboBox the box stays enabled and its text can still
    /// be selected.
    /// </summary>
    bool ICrmPropertyEditor.ReadOnly
    {
      get
      {
        return this.ReadOnly;
      }
      set
      {
        this.ReadOnly = value;
      }
    }

    #endregion
  }
}

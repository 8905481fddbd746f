/*
 * Presents a boolean, picklist, state or status field of a CRM record as a drop-down list of
 * CrmComboBoxItem entries, each pairing a stored value with its display text. Either constructor
 * checks the attribute type, binds the control to one CrmField and calls Initialize. Initialize
 * fills the list for that type and sets _initialized only at the end, so OnSelectedItemChanged
 * passes nothing on while the list is being filled. After that, each selection change raises
 * PropertyValueChanged and checks the selected value against the field again. It raises
 * PropertyValidStateChanged and recolors the control only when validity flips.
 */
using System;
using System.Windows.Forms;

using Ralviro.Crm.Metadata;
using Ralviro.Crm.DynamicEntity;
using Ralviro.Crm.Services.CrmMetadata3;


namespace Ralviro.Crm.WinControls.PropertyEditor
{
  public class CrmComboBox : ComboBox, ICrmPropertyEditor
  {
    private CrmField _field;
    /// <summary>
    /// Stays false until Initialize ends, so the selections made while the list is filled reach
    /// neither the base event nor PropertyValueChanged.
    /// </summary>
    private bool _initialized;
    /// <summary>
    /// Last known validity, seeded from _field.IsValid. Each new check is compared with it, so
    /// validity going from true to false fires the valid-state event once, and staying false fires
    /// nothing.
    /// </summary>
    private bool _validState;
    private bool _autoShowError;

    #region Events

    public event EventHandler PropertyValueChanged;
    public event EventHandler<PropertyValidStateChangedEventArgs> PropertyValidStateChanged;

    #endregion

    #region Constructors

    public CrmComboBox(CrmField field)
    {
      if (field == null)
        throw new ArgumentNullException("field");
      CheckAttributeType(field.Metadata);
      _field = field;
      Initialize();
    }

    public CrmComboBox(CrmDynamicEntity dynamicEntity, string propertyName)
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
      // When the metadata defines the property but the entity has no field for it, a field is
      // created from the metadata and read back, so the editor always binds to a field the entity
      // holds.
      _field = dynamicEntity.Fields[propertyName];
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
      // DropDownList lets the user pick only listed items; typing text is not possible.
      DropDownStyle = ComboBoxStyle.DropDownList;
      _validState = _field.IsValid;
      if (_field.Metadata.IsReadOnly)
        ((ICrmPropertyEditor)this).ReadOnly = true;

      switch (_field.Metadata.Type)
      {
        case AttributeType.Boolean:
          InitializeBoolean();
          break;
        case AttributeType.Picklist:
          InitializePicklist();
          break;
        case AttributeType.State:
        case AttributeType.Status:
          InitializeStateOrStatus();
          break;
        default:
          break;
      }
      Text = _field.FormattedValue;
      // AutoShowError is still false during construction, so this call leaves the default colors.
      SetColors(_field.IsValidValue(Text));
      _initialized = true;
    }

    private void InitializeStateOrStatus()
    {
      // State and status get a single item with a null value and the current formatted text, so
      // the current value is shown but no other can be chosen.
      var emptyItem = new CrmComboBoxItem(null, _field.FormattedValue);
      Items.Add(emptyItem);
      SelectedItem = emptyItem;
    }

    private void InitializeBoolean()
    {
      // A leading blank item with a null value stands for an unset field. It stays selected when
      // the field has no value or the value matches no option.
      CrmComboBoxItem emptyItem = new CrmComboBoxItem(null, string.Empty);
      CrmComboBoxItem selectedItem = emptyItem;
      Items.Add(emptyItem);
      CrmBooleanField booleanField = (CrmBooleanField)_field;
      PicklistAttributeMetadata attributeMetaData = booleanField.TypedMetadata;
      bool? selectedValue = booleanField.TypedValue;
      foreach (Option option in attributeMetaData.Options)
      {
        // Any nonzero option value maps to true. Options 0 and 1 give items false and true, and a
        // TypedValue of true selects the item built from option 1.
        bool optionValue = (option.OptionValue != 0);
        var item = new CrmComboBoxItem(optionValue, option.Description);
        Items.Add(item);
        if (selectedValue.HasValue && (selectedValue.Value == optionValue))
        {
          selectedItem = item;
        }
      }
      SelectedItem = selectedItem;
    }

    private void InitializePicklist()
    {
      CrmComboBoxItem emptyItem = new CrmComboBoxItem(null, string.Empty);
      CrmComboBoxItem selectedItem = emptyItem;
      Items.Add(emptyItem);
      CrmPicklistField picklistField = (CrmPicklistField)_field;
      PicklistAttributeMetadata attributeMetaData = picklistField.TypedMetadata;
      int? selectedValue = picklistField.TypedValue;
      foreach (Option option in attributeMetaData.Options)
      {
        var item = new CrmComboBoxItem(option.OptionValue, option.Description);
        Items.Add(item);
        // Example: a TypedValue of 3 with options 1, 2 and 3 selects the third option's item; a
        // TypedValue of 7 leaves the blank item selected.
        if (selectedValue.HasValue && (selectedValue.Value == option.OptionValue))
        {
          selectedItem = item;
        }
      }
      SelectedItem = selectedItem;
    }

    private void CheckAttributeType(CrmAttributeMetadata attributeMetadata)
    {
      // Only these four types pass; any other type throws ArgumentException naming the attribute.
      switch (attributeMetadata.Type)
      {
        case AttributeType.Boolean:
        case AttributeType.Picklist:
        case AttributeType.State:
        case AttributeType.Status:
          return;
      }
      throw new ArgumentException("The attribute " + attributeMetadata.Name + " cannot be used in a CrmComboBox.");
    }

    private void SetColors(bool valid)
    {
      // Does nothing while AutoShowError is off. Otherwise a valid value gives system window
      // colors and an invalid one gives white on red.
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

    protected override void OnSelectedItemChanged(EventArgs e)
    {
      if (_initialized)
      {
        base.OnSelectedItemChanged(e);
        OnPropertyValueChanged();
      }
    }

    protected virtual void OnPropertyValueChanged()
    {
      if (PropertyValueChanged != null)
        PropertyValueChanged(this, EventArgs.Empty);

      // Validity is judged on the selected item's stored value, not on its display text. That
      // value is null for the blank item or when nothing is selected.
      var cbItem = SelectedItem as CrmComboBoxItem;
      bool curValidState = _field.IsValidValue(cbItem == null ? null : cbItem.Value);

      if (curValidState != _validState)
      {
        _validState = curValidState;
        OnPropertyValidStateChanged(curValidState);
      }
    }

    protected virtual void OnPropertyValidStateChanged(bool newValue)
    {
      SetColors(newValue);
      if (this.PropertyValidStateChanged != null)
      {
        PropertyValidStateChangedEventArgs args = new PropertyValidStateChangedEventArgs(newValue);
        this.PropertyValidStateChanged(this, args);
      }
    }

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

    /// <summary>
    /// Maps to Enabled, so a read-only combo is disabled and cannot be focused or opened.
    /// </summary>
    bool ICrmPropertyEditor.ReadOnly
    {
      get
      {
        return !Enabled;
      }
      set
      {
        Enabled = !value;
      }
    }

    CrmField ICrmPropertyEditor.Field
    {
      get { return _field; }
    }

    object ICrmPropertyEditor.CurrentValue
    {
      get 
      {
        // Returns the selected item's stored value: a bool, an int, or null for a blank or
        // state/status item.
        var cbItem = SelectedItem as CrmComboBoxItem;
        if (cbItem != null)
        {
          return cbItem.Value;
        }
        return null;
      }
    }

    event EventHandler ICrmPropertyEditor.PropertyValueChanged
    {
      // Interface subscriptions are forwarded to the public events, so handlers added either way
      // share one invocation list.
      add { PropertyValueChanged += value; }
      remove { PropertyValueChanged -= value; }
    }

    event EventHandler<PropertyValidStateChangedEventArgs> ICrmPropertyEditor.PropertyValidStateChanged
    {
      add { PropertyValidStateChanged += value; }
      remove { PropertyValidStateChanged -= value; }
    }

    #endregion
  }

  /// <summary>
  /// Pairs a stored value with its display text. ToString returns the text, which is what the
  /// ComboBox shows for each item.
  /// </summary>
  internal class CrmComboBoxItem
  {
    private object _value;
    private string _name;

    public CrmComboBoxItem(object value, string name)
    {
      _value = value;
      _name = name;
    }

    public object Value
    {
      get
      {
        return _value;
      }
    }

    public string Name
    {
      get
      {
        return _name;
      }
    }

    public override string ToString()
    {
      return Name;
    }
  }
}

using System;

using Ralviro.Crm.DynamicEntity;

namespace Ralviro.Crm.WinControls.PropertyEditor
{
  /// <summary>
  /// An editor control bound to one field of a record.
  /// </summary>
  public interface ICrmPropertyEditor
  {
    /// <summary>
    /// When set, the editor colours itself while its value is invalid.
    /// </summary>
    bool AutoShowError { get; set; }

    bool ReadOnly { get; set; }

    CrmField Field { get; }

    /// <summary>
    /// The value the editor currently shows, which is written to the field only when valid.
    /// </summary>
    object CurrentValue { get; }

    event EventHandler PropertyValueChanged;

    event EventHandler<PropertyValidStateChangedEventArgs> PropertyValidStateChanged;
  }
}

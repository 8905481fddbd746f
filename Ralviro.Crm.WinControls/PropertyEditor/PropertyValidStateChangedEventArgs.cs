using System;

namespace Ralviro.Crm.WinControls.PropertyEditor
{
  /// <summary>
  /// Tells that an editor's value turned valid or invalid.
  /// </summary>
  public class PropertyValidStateChangedEventArgs : EventArgs
  {
    private bool _isValid;

    public PropertyValidStateChangedEventArgs(bool isValid)
    {
      _isValid = isValid;
    }

    public bool IsValid
    {
      get { return _isValid; }
    }
  }
}

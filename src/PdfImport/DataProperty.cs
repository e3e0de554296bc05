using System;

namespace Autodesk.AutoCAD.Underlay.PdfImport
{
  /// <summary>
  /// A class representing a property on a model element
  /// </summary>
  internal class DataProperty<T_TYPE>
  {
    private String m_name;
    private Action<String> m_notifier;
    private T_TYPE m_value;

    #region Constructor
    public DataProperty(String name, Action<String> notifier)
    {
      m_name = name;
      m_notifier = notifier;
    }
    #endregion

    #region Public Methods
    public bool IsEqualTo(T_TYPE value)
    {
      bool isEqual = true;
      if (m_value == null)
      {
        isEqual = value == null;
      }
      else if (value == null)
      {
        isEqual = m_value == null;
      }
      else
      {
        isEqual = m_value.Equals(value);
      }
      return isEqual;
    }

    /// <summary>
    /// The name of this property (used as notification key)
    /// </summary>
    public String Name { get { return m_name; } }

    /// <summary>
    /// Forces a notification on the property as is
    /// </summary>
    public void NotifyChanged()
    {
      m_notifier(m_name);
    }

    /// <summary>
    /// Sets the value of the property
    /// </summary>
    /// <param name="value">Value to set</param>
    /// <param name="notifyIfChanged">Notify observers if value actually changed</param>
    /// <returns>True if value changed</returns>
    public bool SetValue(T_TYPE value, bool notifyIfChanged)
    {
      bool changed = SetValueSilent(value);
      if (changed && notifyIfChanged)
      {
        NotifyChanged();
      }
      return changed;
    }

    /// <summary>
    /// Sets the value of the property without notifying observers
    /// </summary>
    /// <param name="value">Value to set</param>
    /// <returns>True if value changed</returns>
    public bool SetValueSilent(T_TYPE value)
    {
      bool changed = !IsEqualTo(value);
      if (changed)
      {
        m_value = value;
      }
      return changed;
    }

    /// <summary>
    /// Gets and sets the value of the property.
    /// Notifies any observers if the value actually changes.
    /// </summary>
    public T_TYPE Value
    {
      get { return this.m_value; }
      set { SetValue(value, true); }
    }
    #endregion
  }
}
